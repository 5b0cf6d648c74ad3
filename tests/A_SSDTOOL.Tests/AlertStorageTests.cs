using System;
using A_SSDTOOL.DB;
using A_SSDTOOL.Info_Obj;
using A_SSDTOOL.PageViewModel;
using Xunit;

namespace A_SSDTOOL.Tests
{
    /// <summary>
    /// These tests write to the shared, persistent database instance, so they leave rows and
    /// settings behind after the run.
    /// </summary>
    public class AlertStorageTests
    {
        [Fact]
        public void SaveAlert_InsertsThenModifiesTheDisksRow()
        {
            // The database file outlives the run, so a fresh serial makes the first save an insert.
            string serial = "ALERT-TEST-" + Guid.NewGuid().ToString("N");
            IA_DB db = IA_DB.ShareInstance_DB_API;

            AlertStorage.SaveAlert(new AlertInfo { Disk_Model = "AlertTestModel", Disk_SN = serial, Email = "a@example.com",
                IsAlert = true, LifeThreshold = 10, CapacityThreshold = 20, TemperatureUnder = 70, TemperatureAbove = 5 });

            // Single proves the first save added exactly one row for this serial.
            AlertInfo row = Assert.Single(db.GetAllData().FindAll((temp) => temp.Disk_SN == serial));
            Assert.Equal("AlertTestModel", row.Disk_Model);
            Assert.Equal("a@example.com", row.Email);
            Assert.True(row.IsAlert);
            Assert.Equal(new[] { 10, 20, 70, 5 }, new[] { row.LifeThreshold, row.CapacityThreshold, row.TemperatureUnder, row.TemperatureAbove });

            // Every field changes, IsAlert to false and TemperatureAbove to 0 included, so a save
            // that kept any old value would fail below.
            AlertStorage.SaveAlert(new AlertInfo { Disk_Model = "AlertTestModel", Disk_SN = serial, Email = "b@example.com",
                IsAlert = false, LifeThreshold = 15, CapacityThreshold = 25, TemperatureUnder = 60, TemperatureAbove = 0 });

            // Still a single row: a second save with the same serial must modify the row, not add
            // another.
            row = Assert.Single(db.GetAllData().FindAll((temp) => temp.Disk_SN == serial));
            Assert.Equal("b@example.com", row.Email);
            Assert.False(row.IsAlert);
            Assert.Equal(new[] { 15, 25, 60, 0 }, new[] { row.LifeThreshold, row.CapacityThreshold, row.TemperatureUnder, row.TemperatureAbove });
        }

        [Fact]
        public void UpDataSMTP_Data_StoresCompleteSettingsAndKeepsThemOnIncompleteOnes()
        {
            // This overwrites whatever SMTP settings the shared database already held.
            IA_DB db = IA_DB.ShareInstance_DB_API;

            db.UpDataSMTP_Data("smtp.example.com", 587, "account", "secret", "sender@example.com");
            // The empty password makes these settings incomplete, so they must leave the ones
            // stored just before untouched.
            db.UpDataSMTP_Data("other.example.com", 25, "account", "", "sender@example.com");

            SMTP_Info smtp = db.GetSMTP_Info();
            Assert.Equal("smtp.example.com", smtp.SMTP_Client);
            Assert.Equal(587, smtp.SMTP_Client_Port);
            Assert.Equal("account", smtp.SMTP_Account);
            Assert.Equal("secret", smtp.SMTP_Password);
            Assert.Equal("sender@example.com", smtp.Sender_Mail);
        }
    }
}
