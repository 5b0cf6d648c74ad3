using A_SSDTOOL.RegistryTable;
using Xunit;

namespace A_SSDTOOL.Tests
{
    public class RegistryTableAPITests
    {
        [Fact]
        public void HiddenWindowHandle_IsStoredReadBackAndCleared()
        {
            // A key of its own keeps the test away from the program's stored values.
            const string app = "A_SSDTOOL.Tests";
            RegistryTableAPI.User_UpdateKey_App(app, "Hidden", "132456");
            Assert.Equal("132456", RegistryTableAPI.User_GetKey_App(app, "Hidden"));
            // An empty string is stored as a value, and it reads back the same as a missing value:
            // "".
            RegistryTableAPI.User_UpdateKey_App(app, "Hidden", "");
            Assert.Equal("", RegistryTableAPI.User_GetKey_App(app, "Hidden"));
            Assert.Equal("", RegistryTableAPI.User_GetKey_App(app, "NoSuchKey"));
        }
    }
}
