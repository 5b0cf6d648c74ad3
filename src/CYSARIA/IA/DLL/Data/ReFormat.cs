using System;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace CYSARIA.IA.DLL.Data
{
    /// <summary>
    /// Stateless conversions between byte buffers, hex and bit strings, bit fields and byte orders.
    /// </summary>
    public static class ReFormat
    {

        /// <summary>
        /// UINT轉String HEX
        /// </summary>
        /// <param name="value">傳入值</param>
        /// <returns>HEX String</returns>
        public static string toHex(uint value)
        {
            // X2 only pads: 5 gives "0x05", and 0x1234 still gives "0x1234".
            return string.Format("0x{0:X2}", value);
        }

        /// <summary>
        /// UINT轉String HEX LEN
        /// </summary>
        /// <param name="value"></param>
        /// <param name="LEN"></param>
        /// <returns></returns>
        public static string toHex(uint value, int LEN)
        {
            // LEN is a minimum digit count: 0x1A with LEN 4 gives "0x001A". Wider values are not
            // cut.
            return string.Format("0x{0:X" + LEN + "}", value);
        }

        /// <summary>
        /// 拿byte指定位置字串並轉換
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="LEN"></param>
        /// <returns></returns>
        public static string toHex(byte[] bytes, int start, int LEN)
        {
            // Null bytes return just "0x", and start + LEN must not pass bytes.Length. For
            // example, {0x12, 0xAB, 0x0C} with start 1 and LEN 2 gives "0xAB0C".
            string strAdd = "0x";
            if (bytes != null)
            {
                var HexString = new StringBuilder();
                for (int i = start; i < start + LEN; i++)
                {
                    HexString.Append(bytes[i].ToString("X2"));
                }
                strAdd += HexString.ToString();
            }

            return strAdd;
        }

        /// <summary>
        /// byte轉 hex string
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string toHex(byte[] bytes)
        {
            // Bytes are joined by "-": {0x01, 0xFF} gives "01-FF". Null or empty input gives "".
            string strAdd = string.Empty;
            if (bytes != null)
            {
                var HexString = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    HexString.Append(bytes[i].ToString("X2"));
                    if (i < bytes.Length - 1)
                        HexString.Append("-");
                }
                strAdd = HexString.ToString();
            }

            return strAdd;
        }

        /// <summary>
        /// Byte To String         基本給CMD用的地方
        /// 2022/05/11            
        /// </summary>
        /// <param name="bytes">Data BYTE</param>
        /// <returns></returns>
        public static string toHexCMD(byte[] bytes)
        {
            // No prefix or separator: {0x01, 0xFF} gives "01FF".
            string strAdd = string.Empty;
            if (bytes != null)
            {
                var HexString = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    HexString.Append(bytes[i].ToString("X2"));
                }
                strAdd = HexString.ToString();
            }

            return strAdd;
        }

        /// <summary>
        /// Byte To String         基本給CMD用的地方
        /// 2022/07/12            
        /// </summary>
        /// <param name="bytes">Data BYTE</param>
        /// <param name="len">To String 的 長度</param>
        /// <returns></returns>
        public static string toHexCMD(byte[] bytes, int len)
        {
            string strAdd = string.Empty;
            if (bytes != null)
            {
                // len is clamped to the array length, so an oversized len prints the whole array.
                int newLen = bytes.Length < len ? bytes.Length : len;
                var HexString = new StringBuilder();
                for (int i = 0; i < newLen; i++)
                {
                    HexString.Append(bytes[i].ToString("X2"));
                }
                strAdd = HexString.ToString();
            }

            return strAdd;
        }

        /// <summary>
        /// Byte To String         基本給CMD用的地方            StartToLen  /     有開始位置
        /// 2022/07/12            
        /// </summary>
        /// <param name="bytes">Data BYTE</param>
        /// <param name="start">起始位置</param>
        /// <param name="len">To String 的 長度</param>
        /// <returns></returns>
        public static string toHexCMD(byte[] bytes, int start, int len)
        {
            // Unlike the matching toHex overload, null returns an empty string rather than "0x".
            string strAdd = string.Empty;
            if (bytes != null)
            {
                var HexString = new StringBuilder();
                for (int i = start; i < start + len; i++)
                {
                    HexString.Append(bytes[i].ToString("X2"));
                }
                strAdd = HexString.ToString();
            }

            return strAdd;
        }

        /// <summary>
        ///  Hex字串轉 Int
        /// </summary>
        /// <param name="hStr"></param>
        /// <returns></returns>
        public static int hexStrToInt(string hStr)
        {
            // Convert.ToInt32 with base 16 accepts an optional "0x" prefix and returns 0 for null.
            // "FFFFFFFF" gives -1.
            return Convert.ToInt32(hStr, 16);
        }

        ///<summary>
        ///Returns 1 if the bit at position bitNumber is one.
        ///</summary>
        public static byte GetBit(byte b, int bitNumber)
        {
            // 0x08 with bitNumber 3 gives 1.
            return (byte)((b & (1 << bitNumber)) >> bitNumber);
        }

        /// <summary>
        /// 用byte 取 byte BIT的值  //Ex :sbit :第二bit開始算  取4BIT數值  //A+  ATP 命令: 0x9E TEMPETURE >>  temp.LifeTimeTemperatureT
        /// </summary>
        /// <param name="b">傳入7bye</param>
        /// <param name="sbit">從第幾bit開始算</param>
        /// <param name="bLEN">擷取的BIT長度</param>
        /// <returns></returns>
        public static byte GetBitsValue(byte b, int sbit, int bLEN)
        {
            // Takes bLEN bits upward from sbit, clipped at bit 7. For example, b = 0xB4 (1011
            // 0100) with sbit 2 and bLEN 4 takes bits 2 to 5 and returns 0x0D.
            int n = 0;
            int no = 0;
            for (int i = sbit; i < 8; i++)
            {
                if (no < bLEN)
                {
                    n |= ((1 << i) & b);
                    no++;
                }
            }
            return (byte)((n) >> (sbit));
        }


        /// <summary>
        /// Takes int and byte # and return int byte.
        /// byteNumber 0 為最高位 byte, 3 為最低位 byte
        /// </summary>
        /// <param name="intValue"></param>
        /// <param name="byteNumber">第?个byte</param>
        /// <returns></returns>
        public static byte GetByte(int intValue, int byteNumber)
        {
            // byteNumber 0 is the most significant byte: 0x11223344 gives 0x11 for 0 and 0x44 for
            // 3. Any other index throws.
            return new[] { (byte)(intValue >> 24), (byte)(intValue >> 16), (byte)(intValue >> 8), (byte)intValue }[byteNumber];
        }

        /// <summary>
        /// 20210624 取來完的 INT값
        /// </summary>
        /// <param name="B">取來完的값</param>
        /// <param name="sB">起始位置</param>
        /// <param name="BLEN">byte長度 1 = 8bit</param>
        /// <returns></returns>
        public static int GetBytesValue(byte[] B, int sB, int BLEN, bool reverse)
        {
            // reverse = true reads big-endian and false reads little-endian: {0x12, 0x34} with
            // BLEN 2 gives 0x1234 or 0x3412. Reading stops at the array end, so a short array
            // yields fewer bytes instead of throwing. Only four bytes fit in the int result.
            int n = 0;
            int no = 0;
            for (int i = sB; i < B.Length; i++)
            {
                if (no < BLEN)
                {
                    if (i == sB)
                    {
                        if (reverse)
                        {
                            n |= B[i];
                        }
                        else
                        {
                            n = B[i] | n;
                        }
                    }
                    else
                    {
                        if (reverse)
                        {
                            n = (n << 8) | B[i];
                        }
                        else
                        {
                            n = ((B[i]) << (8 * no)) | n;
                        }
                    }
                }
                no++;
            }
            return n;
        }

        /// <summary>
        /// 2020/09/18  把Microsoft拿來的字串小端轉換出來
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string byteArrayToString(ushort[] data)
        {
            // Each 16-bit word holds its first character in the high byte. BlockCopy on a
            // little-endian host puts the low byte first, so each pair is swapped back: word
            // 0x4142 becomes bytes 41 42, "AB". Trim drops the space padding.
            byte[] temp = new byte[data.Length * 2];
            Buffer.BlockCopy(data, 0, temp, 0, temp.Length);
            for (int i = 0; i < temp.Length; i += 2)
            {
                if (i + 1 < temp.Length)
                {
                    byte b = temp[i];
                    temp[i] = temp[i + 1];
                    temp[i + 1] = b;
                }
            }

            return Encoding.ASCII.GetString(temp).Trim();
        }

        /// <summary>
        /// 2020/10/07  Change Character To ASCII
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string byteArrayToString(char[] data)
        {
            byte[] temp = new byte[data.Length];
            Encoding.ASCII.GetBytes(data, 0, data.Length, temp, 0);

            return Encoding.ASCII.GetString(temp).Trim();
        }

        /// <summary>
        /// SWAP 16BIT
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static ushort SWAP16(ushort data) //SWAP 16BIT
        {
            // 0x1234 gives 0x3412.
            return (UInt16)(((data & 0x00FF) << 8) |
                            ((data & 0xFF00) >> 8));
        }

        /// <summary>
        /// WAP 32BIT
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static ulong SWAP32(ulong data) //SWAP 32BIT
        {
            // Only the low 32 bits are used: 0x11223344 gives 0x44332211.
            return (data & 0xFF) << 24 |
                    ((data & 0xFF00) << 8) |
                    ((data & 0xFF0000) >> 8) |
                    ((data & 0xFF000000) >> 24);
        }

        public static byte bitConvertFromByte(byte src)
        {
            // The hex digits are reversed and read back as decimal: 0x12 gives "21" and returns
            // 21. A digit A to F leaves a non-decimal string, and the parse throws
            // FormatException.
            string byteChange = src.ToString("X");
            byte[] srcbyte = System.Text.Encoding.UTF8.GetBytes(byteChange);
            // A second GetBytes call gives dstbyte its own array, so writing the reversed digits
            // never overwrites srcbyte while it is still being read.
            byte[] dstbyte = System.Text.Encoding.UTF8.GetBytes(byteChange);
            for (int i = 0; i < srcbyte.Length; i++)
            {
                dstbyte[srcbyte.Length - 1 - i] = srcbyte[i];
            }
            return (byte)Convert.ToInt32(System.Text.Encoding.UTF8.GetString(dstbyte));
        }

        /// <summary>
        /// 不足位元自動補0
        /// </summary>
        /// <param name="data"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public static byte[] addZeroToEmptyBuf(byte[] data, int len)
        {
            // Shorter data is padded with zeros and longer data is cut: {1, 2} with len 4 gives
            // {1, 2, 0, 0}.
            byte[] newdata = new byte[len];
            for (int i = 0; i < len; i++)
            {
                if (i < data.Length)
                {
                    newdata[i] = data[i];
                }
                else
                {
                    newdata[i] = 0;
                }
            }
            return newdata;
        }


        /// <summary>
        /// 用Bit 拼byte
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static byte bitToByte(ArrayList list)
        {
            // Each bit is ORed in at its shift, so repeated shifts merge: {1, 0} and {1, 3} give
            // 0x09. Every element must be a BitObj, or the foreach cast throws.
            byte temp = 0x0;
            foreach (BitObj bobj in list)
            {
                temp = (byte)(temp | (bobj.bit << bobj.leftShift));
            }
            return temp;
        }

        /// <summary>
        /// By start to catch bytes 如果 reverse = true 為反向讀取rg1[201]改成讀取rg1[7](3.0專用部分)
        /// </summary>
        /// <param name="data"></param>
        /// <param name="start"></param>
        /// <param name="cnt"></param>
        /// <returns></returns>
        public static byte[] catchByteData(byte[] data, int start, int cnt, bool reverse)
        {
            // With reverse set, the range is returned back to front: data {1, 2, 3, 4} with start
            // 1 and cnt 3 gives {4, 3, 2}. start + cnt must not pass data.Length.
            byte[] buff = new byte[cnt];
            if (reverse == true)
            {
                for (int i = start; i < (start + cnt); i++)
                {
                    buff[i - start] = data[start + cnt - (i - start) - 1];
                }
            }
            else
            {
                for (int i = start; i < (start + cnt); i++)
                {
                    buff[i - start] = data[i];
                }
            }
            return buff;
        }

        /// <summary>
        /// Byte To Struct
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="strcutType"></param>
        /// <returns></returns>
        public static object ByteToStructure(byte[] bytes, Type strcutType)
        {
            // bytes must hold at least Marshal.SizeOf(strcutType) bytes, or Marshal.Copy throws;
            // extra bytes are ignored. The finally block frees the unmanaged buffer even when the
            // copy or the marshalling throws.
            int size = Marshal.SizeOf(strcutType);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(bytes, 0, buffer, size);
                return Marshal.PtrToStructure(buffer, strcutType);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

        }

        /// <summary>
        /// Int to BitArray   ByeToBit
        /// </summary>
        /// <param name="intValue"></param>
        /// <returns></returns>
        public static BitArray IntTobitArray(ushort intValue)
        {
            // The two reversals cancel, so the bits follow BitConverter's host byte order. On a
            // little-endian host, index i of the BitArray is bit i of the value; for example,
            // 0x0100 sets only index 8.
            Byte[] byteb = BitConverter.GetBytes(intValue);
            Array.Reverse(byteb);
            return new BitArray(catchByteData(byteb, 0, byteb.Length, true));
        }

        /// <summary>
        /// Byte To Binay String
        /// </summary>
        /// <param name="data"></param>
        /// <param name="start"></param>
        /// <param name="buflen"></param>
        /// <returns></returns>
        public static string byteTobitString(byte[] data, int start, int len)
        {
            // BitArray numbers the bits of each byte from the lowest, so 0x01 prints as "1000
            // 0000". A space follows every fourth bit except the last.
            BitArray ba = new BitArray(catchByteData(data, start, len, false));
            string buff = "";

            for (int i = 0; i < ba.Length; i++)
            {
                buff += ba[i] ? "1" : "0";
                if ((i + 1) % 4 == 0 && i != ba.Length - 1)
                {
                    buff += " ";
                }
            }
            return buff;
        }

        /// <summary>
        /// Hex String to Byte
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        public static byte[] hexStrToByte(this string hexString)
        {
            // Stripping "-" and "0x" lets the output of toHex and toHexCMD parse back: "0x12-AB"
            // gives {0x12, 0xAB}. An odd number of digits makes the last Substring throw.
            hexString = hexString.Replace("-", "");
            hexString = hexString.Replace("0x", "");

            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < hexString.Length; i += 2)
                returnBytes[i / 2] = Convert.ToByte(hexString.Substring(i, 2), 16);

            return returnBytes;
        }


        /// <summary>
        /// DateTimeToLong
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static long ConvertDateTimeToLong(DateTime dt)
        {
            System.DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            TimeSpan toNow = dt.Subtract(startTime);
            long timeStamp = toNow.Ticks;
            // A tick is 100 ns, so dropping seven digits leaves whole seconds.
            timeStamp = long.Parse(timeStamp.ToString().Substring(0, timeStamp.ToString().Length - 7));
            return timeStamp;
        }

        /// <summary>
        /// LongToDateTime
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public static DateTime ConvertLongToDateTime(long d)
        {
            System.DateTime time = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            // d counts seconds; appending seven zeros turns it into ticks, so 60 gives 600000000
            // ticks.
            long lTime = long.Parse(d + "0000000");
            TimeSpan toNow = new TimeSpan(lTime);
            return time.Add(toNow);
        }


        /// <summary>
        /// Edian To UINT32
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="start"></param>
        /// <param name="LEN"></param>
        /// <returns></returns>
        public static UInt32 EdianToUInt(byte[] bytes, int start, int LEN)
        {
            // Reads the range as big-endian. LEN must be at least 4, because ToUInt32 reads four
            // bytes from the reversed buffer: {0x00, 0x00, 0x01, 0x02} gives 258. Null bytes leave
            // a zero buffer.
            byte[] bEdian = new byte[LEN];
            if (bytes != null)
            {
                System.Buffer.BlockCopy(bytes, start, bEdian, 0, bEdian.Length);
                if (System.BitConverter.IsLittleEndian)
                    Array.Reverse(bEdian);
            }
            return BitConverter.ToUInt32(bEdian, 0);
        }

        /// <summary>
        /// Edian To UINT64
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="start"></param>
        /// <param name="LEN"></param>
        /// <returns></returns>
        public static UInt64 EdianToUlong(byte[] bytes, int start, int LEN)
        {
            // Same as EdianToUInt, but LEN must be at least 8 for ToUInt64.
            byte[] bEdian = new byte[LEN];
            if (bytes != null)
            {
                System.Buffer.BlockCopy(bytes, start, bEdian, 0, bEdian.Length);
                if (System.BitConverter.IsLittleEndian)
                    Array.Reverse(bEdian);
            }

            return BitConverter.ToUInt64(bEdian, 0);
        }

        // 小端轉大端
        public static string LittleConvertToBigEdianString(byte[] bytes, int start, int LEN)
        {
            // Reverses the range on a little-endian host: {0x01, 0x02, 0x03} with LEN 3 gives
            // "03-02-01".
            byte[] bEdian = new byte[LEN];
            if (bytes != null)
            {
                System.Buffer.BlockCopy(bytes, start, bEdian, 0, bEdian.Length);
                if (System.BitConverter.IsLittleEndian)
                    Array.Reverse(bEdian);
            }

            return BitConverter.ToString(bEdian);
        }
    }

    /// <summary>
    /// 單一 bit 與其左移位置
    /// </summary>
    public class BitObj
    {
        /// <summary>
        /// The bit is shifted left by leftShift when combined in bitToByte.
        /// </summary>
        public byte bit;
        public byte leftShift;

        public BitObj(byte data, byte shift)
        {
            bit = data;
            leftShift = shift;
        }
    }
}
