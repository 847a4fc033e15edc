/*
 * Drives a card reader for 4442 cards through the IC and IC4442 calls: checking the device,
 * reading a card number, and writing a card number behind a six-hex-digit password. Each public
 * operation opens the device into the shared static icdev, checks the device status and version,
 * and does its work through private helpers. Those helpers read icdev and write the status code st
 * without taking them as parameters, and the operation then calls IC.ic_exit. Because this state
 * is static and unguarded, operations must not overlap. Outcomes come back as IC4442Result, with
 * reader beeps as audible feedback.
 */
using System;
using System.Text;

namespace Selvania.Common
{
    /// <summary>
    /// After a successful read, Message carries the card number text instead of a status message.
    /// </summary>
    public class IC4442Result
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string Code { get; set; }
    }

    /// <summary>
    /// A port and baud pair that mirrors the optional parameters of the public operations, whose
    /// defaults are 0 and 9600.
    /// </summary>
    public class IC4442Model
    {
        public short Port { get; set; }

        public int Baud { get; set; }
    }

    public static class ICHelper
    {
        /// <summary>
        /// Shared by every helper: each public method sets it before calling the private helpers,
        /// which read it implicitly.
        /// </summary>
        public static int icdev;//设备逻辑号
        /// <summary>
        /// Holds the last status code returned by a card call. Every check here treats 0 as success
        /// and anything else as failure.
        /// </summary>
        public static short st;//通讯状态

        /// <summary>
        /// 写IC卡卡号
        /// </summary>
        /// <param name="cardNo"></param>
        /// <returns></returns>
        public static IC4442Result WriteICCardNo(string cardNo,string pwd, short port = 0, int baud = 9600)
        {
            //初始化出参
            var result = new IC4442Result();

            try
            {
                // The steps run in order: open the port, read the status, query the version,
                // verify the password, set the password, then write the padded number. Each
                // failing step stores its own message and skips the rest.
                st = 0;
                byte[] Sver = new byte[30];
                byte[] Cver = new byte[30];
                st = IC.lib_ver(Sver);
                string Sver2 = Encoding.ASCII.GetString(Sver);

                // A positive handle means the port opened. Zero or a negative value is reported as
                // a failure to open the serial port.
                icdev = IC.ic_init(port, baud);
                if (icdev > 0)
                {
                    byte[] status = new byte[5];
                    st = IC.get_status(icdev, status);
                    if (st != 0)
                    {
                        result.Message = "获取设备状态失败！";
                    }
                    else
                    {
                        // The version query only serves as a readiness check; the bytes it places
                        // in Cver are not used afterwards.
                        st = IC.srd_ver(icdev, 18, Cver);
                        if (st == 0)
                        {
                            //密码校验
                            bool isDefaultPwd = CheckCardPwd("ffffff");
                            // The card password is tried first as ffffff and then as pwd.
                            // Whichever one passes becomes the old password given to SetPwd, which
                            // sets the card password to pwd. If both fail, the message includes
                            // the count from GetCardCount.
                            if (isDefaultPwd || CheckCardPwd(pwd))
                            {
                                result = SetPwd(isDefaultPwd ? "ffffff" : pwd, pwd);
                                if (result.Success)
                                {
                                    //不足32位，后面补0
                                    var cardLength = cardNo.Length;
                                    // Card numbers shorter than 32 characters are right-padded
                                    // with '0', so "12AB" becomes 12AB followed by 28 zeros. A
                                    // longer number gives a negative castNum, so no padding is
                                    // added and WriteCardNo rejects it.
                                    var castNum = 32 - cardLength;

                                    for (int i = 0; i < castNum; i++)
                                    {
                                        cardNo = cardNo + "0";
                                    }
                                    result = WriteCardNo(cardNo);
                                }
                                else
                                {
                                    result.Message = "加密失败";
                                }
                            }
                            else
                            {
                                result.Message = "密码校验失败！(" + GetCardCount() + ")";
                            }
                        }
                        else
                        {
                            result.Message = "读取硬件版本号失败！";
                        }
                    }
                }
                else
                {
                    result.Message = "打开串口失败！";
                }
            }
            catch (Exception ex)
            {
                result.Message = ex.Message;
            }

            // Runs after success, after any failed step and after an exception, because the catch
            // above does not return.
            IC.ic_exit(icdev);
            return result;
        }

        /// <summary>
        /// 读IC卡卡号
        /// </summary>
        /// <returns></returns>
        public static IC4442Result ReadICCardNo(string pwd, bool needpwd = false, short port = 0, int baud = 9600)
        {
            //初始化出参
            var result = new IC4442Result();

            try
            {
                // Same opening sequence as WriteICCardNo. Each failure here beeps twice.
                st = 0;
                byte[] Sver = new byte[30];
                byte[] Cver = new byte[30];
                st = IC.lib_ver(Sver);
                string Sver2 = Encoding.ASCII.GetString(Sver);

                icdev = IC.ic_init(port, baud);
                if (icdev > 0)
                {
                    byte[] status = new byte[5];
                    st = IC.get_status(icdev, status);
                    if (st != 0)
                    {
                        result.Message = "获取设备状态失败！";

                        Beep();

                        Beep();
                    }
                    else
                    {
                        st = IC.srd_ver(icdev, 18, Cver);
                        if (st == 0)
                        {
                            // Success set here does not survive: ReadCardNoFunc returns a new
                            // result, and a failed password check sets Success back to false.
                            result.Success = true;
                           
                            // When needpwd is false, no password is presented and pwd is ignored.
                            if (needpwd)
                            {
                                //密码校验
                                if (CheckCardPwd(pwd))
                                {
                                    result = ReadCardNoFunc();
                                }
                                else
                                {
                                    byte cnt = 0;
                                    // The number shown after a failed check comes from rsct_4442,
                                    // the same call that GetCardCount makes.
                                    IC4442.rsct_4442(icdev, out cnt);
                                    result.Message = String.Format("密码校验失败，请确认是否空白卡或其他卡！{0}", cnt.ToString());
                                    result.Success = false;
                                }
                            }
                            else
                            {
                                //直接读
                                result = ReadCardNoFunc();
                            }
                        }
                        else
                        {
                            result.Message = "读取硬件版本号失败！";
                            Beep();

                            Beep();
                        }
                    }
                }
                else
                {
                    result.Message = "打开串口失败！";
                    Beep();

                    Beep();
                }
            }
            catch (Exception ex)
            {
                result.Message = ex.Message;
            }

            // Closes the handle whether the read succeeded, failed or threw.
            IC.ic_exit(icdev);
            return result;
        }

        /// <summary>
        /// 写IC卡卡号
        /// </summary>
        /// <returns></returns>
        private static IC4442Result WriteCardNo(string cardNo)
        {
            //初始化出参
            var result = new IC4442Result();

            // Accepts only exactly 32 hexadecimal characters and returns a failure, without
            // touching the card, for any other length or character.
            int i = 0;
            byte[] key = new byte[20];
            byte[] dataout = new byte[40];

            //校验输入字符长度
            if (cardNo.Length != 32)
            {
                result.Message = "请正确输入数据，数据长度必须为16字节！";
                return result;
            }
            //校验字符是否符合十六进制字符
            string tbRWdata_text = cardNo;
            // The loop stops at the first non-hex character, so i equals the length only when
            // every character is 0-9, a-f or A-F. For example, "12AG…" stops at i = 3.
            for (i = 0; i < tbRWdata_text.Length; ++i)
            {
                if ((tbRWdata_text[i] >= '0') && (tbRWdata_text[i] <= '9'))
                {
                    continue;
                }
                else if ((tbRWdata_text[i] >= 'a') && (tbRWdata_text[i] <= 'f'))
                {
                    continue;
                }
                else if ((tbRWdata_text[i] >= 'A') && (tbRWdata_text[i] <= 'F'))
                {
                    continue;
                }
                else
                {
                    break;
                }
            }
            //校验字符是否符合十六进制字符
            if (i != tbRWdata_text.Length)
            {
                result.Message = "数据必须为十六进制数！";
                return result;
            }

            // The 32 ASCII characters go through IC.asc_hex into key, and key is then written with
            // IC4442.swr_4442. Only a status of 0 counts as a successful write.
            dataout = Encoding.ASCII.GetBytes(tbRWdata_text);
            IC.asc_hex(dataout, key, 32);
            st = IC4442.swr_4442(icdev, 64, 16, key);
            if (st == 0)
            {
                result.Message = "写数据成功！";
                result.Success = true;
            }
            else
            {
                result.Message = "写数据失败！";
            }
            return result;
        }

        /// <summary>
        /// 读办卡码事件
        /// </summary>
        /// <returns></returns>
        private static IC4442Result ReadCardNoFunc()
        {
            //初始化出参
            var result = new IC4442Result();

            // Reads into indata with srd_4442 and then passes indata and the 32-byte dataout to
            // IC.hex_asc.
            int i = 0;
            byte[] indata = new byte[16];
            byte[] dataout = new byte[32];

            for (i = 0; i < 16; ++i)
            {
                indata[i] = 0x00;
            }

            for (i = 0; i < 32; ++i)
            {
                dataout[i] = 0x00;
            }
            st = IC4442.srd_4442(icdev, 64, 16, indata);
            if (st == 0)
            {

                st = IC.hex_asc(indata, dataout, 16);
                // On success, Message holds the 32-character ASCII text in dataout, and callers
                // take this as the card number.
                result.Message = Encoding.ASCII.GetString(dataout);
                result.Success = true;
            }
            else
            {
                result.Message = "读卡失败";
                Beep();
            }

            // This beep sounds on every read, so a failed read beeps twice in total.
            Beep();

            return result;
        }

        public static IC4442Result CheckICDevice(short port = 0, int baud = 9600)
        {
            //初始化出参
            var result = new IC4442Result();

            try
            {
                st = 0;
                byte[] Sver = new byte[30];
                byte[] Cver = new byte[30];
                st = IC.lib_ver(Sver);
                string Sver2 = Encoding.ASCII.GetString(Sver);

                // Unlike the read and write paths, this check opens the device with IC.auto_init.
                icdev = IC.auto_init(port, baud);
               
                if (icdev > 0)
                {
                    byte[] status = new byte[5];
                    st = IC.get_status(icdev, status);
                    if (st != 0)
                    {
                        result.Message = "获取设备状态失败！";
                        Beep();

                        Beep();
                    }
                    else
                    {
                        st = IC.srd_ver(icdev, 18, Cver);
                        if (st == 0)
                        {
                            // Success requires the port to open, the status read to pass and the
                            // version query to return 0. It gives one beep on success and two on
                            // each failure.
                            result.Success = true;
                          
                            result.Message = "设备连接成功！";
                            Beep();
                        }
                        else
                        {
                            result.Message = "读取硬件版本号失败！";
                            Beep();

                            Beep();
                        }
                    }
                }
                else
                {
                    result.Message = "打开串口失败！";
                    Beep();
                    Beep();
                }
            }
            catch (Exception ex)
            {
                result.Message = ex.Message;
            }

            // The device is closed after the check, so later operations reopen it themselves.
            IC.ic_exit(icdev);

            return result;
        }

        /// <summary>
        /// 校验卡密码
        /// </summary>
        /// <param name="skey"></param>
        /// <returns></returns>
        private static bool CheckCardPwd(string skey)
        {
            // skey is expected to be six characters. It is turned into key and presented with
            // csc_4442, and only status 0 counts as a match. st keeps that status.
            byte[] dataout = new byte[20];
            byte[] key = new byte[20];
            dataout = Encoding.ASCII.GetBytes(skey);
            short aaa = IC4442.rsc_4442(icdev, 3, key);
            IC.asc_hex(dataout, key, 6);
            st = IC4442.csc_4442(icdev, 3, key);
            return st == 0 ? true : false;
        }

        /// <summary>
        /// 蜂鸣器
        /// </summary>
        /// <returns></returns>
        private static bool Beep()
        {
            // Uses the shared icdev, so it reaches the reader only while a public operation has
            // the device open. Its status overwrites st.
            st = IC.dv_beep(icdev, Convert.ToInt16(10));
            return st == 0 ? true : false;
        }
        /// <summary>
        /// Public beep in which the caller chooses the value passed to dv_beep, 10 by default. It
        /// uses whatever icdev currently holds.
        /// </summary>
        public static bool Beeps(short t=10)
        {
            st = IC.dv_beep(icdev, t);
            return st == 0;
        }
        /// <summary>
        /// 获取卡解密剩余次数
        /// </summary>
        /// <returns></returns>
        private static int GetCardCount()
        {
            // Widens the byte that rsct_4442 reports into an int. WriteICCardNo shows this count
            // after both password attempts fail.
            byte cnt = 0;
            IC4442.rsct_4442(icdev, out cnt);
            return (int)cnt;
        }

        /// <summary>
        /// 设置密码
        /// </summary>
        /// <returns></returns>
        private static IC4442Result SetPwd(string oldpwd,string newpwd)
        {
            //初始化出参
            var result = new IC4442Result();

            //校验输入字符长度
            if (newpwd.Length != 6)
            {
                 // newpwd must be exactly six hexadecimal characters, such as 1A2B3C. Any other
                 // length or a non-hex character fails before the card is touched.
                 result.Message = "密码长度为6位";
                return result;
            }

            //校验字符是否符合十六进制字符
            int i = 0;
            for (i = 0; i < newpwd.Length; ++i)
            {
                if ((newpwd[i] >= '0') && (newpwd[i] <= '9'))
                {
                    continue;
                }
                else if ((newpwd[i] >= 'a') && (newpwd[i] <= 'f'))
                {
                    continue;
                }
                else if ((newpwd[i] >= 'A') && (newpwd[i] <= 'F'))
                {
                    continue;
                }
                else
                {
                    break;
                }
            }
            if (i != newpwd.Length)
            {
                result.Message = "数据必须为十六进制数，数字或字母！";
                return result;
            }

            // The six characters pass through IC.asc_hex into the three-byte key that wsc_4442
            // writes.
            byte[] key = new byte[3];
            byte[] dataout = new byte[6];
            dataout = Encoding.ASCII.GetBytes(newpwd);
            IC.asc_hex(dataout, key, 6);

            //校验就密码
            bool b = CheckCardPwd(oldpwd);
            // The old password is presented again right before writing, even when the caller has
            // just checked it. Success is set only when wsc_4442 returns 0. A failed write beeps
            // twice and leaves Message empty.
            if (b)
            {
                short aa = IC4442.wsc_4442(icdev, 3, key);
                Beep();
                if (aa != 0)
                {
                    Beep();
                }
                else
                {
                    result.Success = true;
                }
            }
            else
            {
                result.Message = "密码校验失败！";
                Beep();
                Beep();
            }
            return result;
        }

        /// <summary>
        /// 重置密码
        /// </summary>
        /// <returns></returns>
        private static IC4442Result RetPwd(string oldpwd)
        {
            // The value checked and written is the fixed ffffff, not the argument. oldpwd is only
            // the password presented to the card before writing.
            string tbPassword_old_text = "ffffff";
            IC4442Result result = new IC4442Result();
            //校验输入字符长度
            if (tbPassword_old_text.Length != 6)
            {
                result.Message = "密码长度为6位";
                return result;
            }

            //校验字符是否符合十六进制字符
            int i = 0;
            for (i = 0; i < tbPassword_old_text.Length; ++i)
            {
                if ((tbPassword_old_text[i] >= '0') && (tbPassword_old_text[i] <= '9'))
                {
                    continue;
                }
                else if ((tbPassword_old_text[i] >= 'a') && (tbPassword_old_text[i] <= 'f'))
                {
                    continue;
                }
                else if ((tbPassword_old_text[i] >= 'A') && (tbPassword_old_text[i] <= 'F'))
                {
                    continue;
                }
                else
                {
                    break;
                }
            }
            if (i != tbPassword_old_text.Length)
            {
                result.Message = "数据必须为十六进制数，数字或字母！";
                return result;
            }

            byte[] key = new byte[3];
            byte[] dataout = new byte[6];
            dataout = Encoding.ASCII.GetBytes(tbPassword_old_text);
            IC.asc_hex(dataout, key, 32);

            //校验就密码
            bool b = CheckCardPwd(oldpwd);
            if (b)
            {
                short aa = IC4442.wsc_4442(icdev, 3, key);
                Beep();
                if (aa != 0)
                {
                    Beep();
                }
            }
            else
            {
                result.Message = "密码校验失败！";
                Beep();
                Beep();
            }
            return result;
        }
    }
}
