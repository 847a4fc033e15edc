using System;
using System.Windows;
using System.Windows.Controls;
using System.Text;
using URF_o_base_;

namespace Selvania.Common
{
    public class URFHelper
    {


        public static int icdev = 0;//阅读器通讯接口标识符
        /// <summary>
        /// 写卡扇区
        /// </summary>
        public static int sec = 1;
        public static int st;
        public static int cardmode = 0;
        /// <summary>
        /// 认证密钥方式 0A和0B
        /// </summary>
        public static int keymode = 0; //0：A密钥 1：B密钥 ，0x60，0x61

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="pwd"></param>
        /// <param name="port"></param>
        /// <param name="baud"></param>
        /// <returns></returns>
        public static IC4442Result URFResetICCard(string pwd = "FFFFFFFFFFFF", Int16 port = 1, Int32 baud = 115200)
        {
            IC4442Result _result = new IC4442Result();
          
            try
            {
                //"rf_init：读卡器初始化函数"为com口连接设备时的初始化函数，使用后用"rf_exit"函数退出
                icdev = URFCommon.rf_init(port, baud);//连接设备函数
                                          
                if (icdev > 0)
                {
                    st = URFCommon.rf_beep(icdev, 10);//蜂鸣器提示音
                                                      //"rf_get_status"为读卡器"rf_poll"后的状态信息
                    byte[] status = new byte[30];
                    st = URFCommon.rf_get_status(icdev, status);//获取设备状态
                   
                    if (st == 0)
                    {
                        //REF rf_card: 读卡器对S50卡复位天线操作的函数.
                        uint TagType = 0;
                        st = URF.rf_card(icdev, cardmode, out TagType);//激活卡片
                      

                        //"rf_load_key"和"rf_authentication"两个函数用来装入钥匙（把卡的密码装入机器）,和对卡读写操作的密码进行卡片内部扇区认证，如果用错了会导致该扇区被锁死。
                        byte[] pwd1 = new byte[12];
                        byte[] pwd2 = new byte[6];        
                        pwd1 = System.Text.Encoding.ASCII.GetBytes(pwd);//验证钥匙
                        URFCommon.a_hex(pwd1, pwd2, 12);

                        //装载密码，1==B密码，0==A密码。
                        st = URFCommon.rf_load_key(icdev, Convert.ToByte(1), sec, pwd2);
                        if (st == 0)//装载密码                      
                        {

                            st = URF.rf_authentication(icdev, 0, sec);//认证密码
                            if (st == 0)//如果为0的话，说明认证成功了，那你就可以对指定的扇区进行操作，如果非等于0，表示错误，具体错误代码参考API手册及URF.h                           
                            {

                                byte[] snr = new byte[16];//清空原扇区数据
                                URFCommon.a_hex(System.Text.Encoding.ASCII.GetBytes(new string('0', 32)), snr, 32);
                                st = URF.rf_write(icdev, sec * 4, snr);


                                byte[] newSnr = new byte[17];//新扇区控制字将卡重新加密
                                byte[] keyA = new byte[7];
                                byte[] controlBits = new byte[17];//控制位
                                byte[] keyB = new byte[7];
                                newSnr = System.Text.Encoding.ASCII.GetBytes("FFFFFFFFFFFF");
                                URFCommon.a_hex(newSnr, keyA, 12);
                                //有些特殊的卡，打开之后密钥可以认证成功，但是提示不能改变，原因是控制后4BYTE 如下 FF 07 80 69 这是新发卡的默认设置（两个
                                //扇区要一样），如果想把卡重新加密，就把控制后四个字节改成如下一个，然后发卡或者格式化它
                                controlBits = System.Text.Encoding.ASCII.GetBytes("FFFFFFFFFFFF");//控制位
                                URFCommon.a_hex(controlBits, keyB, 12);
                                //通过"rf_changeb"修改控制字，重点，重点，谨慎修改，修改该函数可能会导致卡片损坏，扇区被锁死，遇到此函数请仔细看API，URF.h和设备开发指南
                                st = URF.rf_changeb3(icdev, sec, keyA, 0, 0, 0, 1, 0x69, keyB);




                                if (st == 0)
                                {
                                    _result.Success = true;
                                    _result.Message = "初始化成功";
                                    st = URFCommon.rf_beep(icdev, 10);
                                }
                                else
                                {
                                    _result.Success = false;
                                    _result.Message = "初始化失败!";
                                }

                            }
                            else
                            {
                                _result.Success = false;
                                _result.Message = "认证密码失败";
                            }

                        }
                        else
                        {
                            _result.Success = false;
                            _result.Message = "装载密码失败";
                        }
                    }
                    
                }
                else
                {
                    _result.Success = false;
                    _result.Message = "设备连接失败";
                }
            }
            catch (Exception ex)
            {
                _result.Success = false;
                _result.Message = ex.Message;
            }
            finally
            {
                if (icdev > 0)//COM口退出后会把﻿icdev重置为0
                {
                    st = URFCommon.rf_exit((int)icdev);
                }
            }
            return _result;
        }

        public static IC4442Result URFCheckICDevice(Int16 port = 0, Int32 baud = 115200)
        {
            IC4442Result _result = new IC4442Result();

            try
            {
                //"rf_init：读卡器初始化函数"为com口连接设备时的初始化函数，使用后用"rf_exit"函数退出
                icdev = URFCommon.rf_init(port, baud);//连接设备函数

                if (icdev > 0)
                {
                    st = URFCommon.rf_beep(icdev, 10);//蜂鸣器提示音
                                                      //"rf_get_status"为读卡器"rf_poll"后的状态信息
                    byte[] status = new byte[30];
                    st = URFCommon.rf_get_status(icdev, status);//获取设备状态
                    if (st == 0)
                    {
                        _result.Success = true;
                        _result.Message = "设备连接成功!";
                    }

                }
                else
                {
                    _result.Success = false;
                    _result.Message = "设备连接失败";
                }
            }
            catch (Exception e)
            {
                AppLogger.Error(e.Message, e, true);
                _result.Success = false;
                _result.Message = "连接设备时，应用程序发生异常！";
            }
            finally
            {
                if (icdev > 0)//COM口退出后会把﻿icdev重置为0
                {
                    st = URFCommon.rf_exit((int)icdev);
                }
            }
            return _result;
        }
        public static IC4442Result URFWriteCardNo(string cardNo, string pwd = "FFFFFFFFFFFF", Int16 port = 0, Int32 baud = 115200)
        {
            IC4442Result _result = new IC4442Result ();



            try
            {
                //"rf_init：读卡器初始化函数"为com口连接设备时的初始化函数，使用后用"rf_exit"函数退出
                icdev = URFCommon.rf_init(port, baud);//连接设备函数

                if (icdev > 0)
                {
                    //"rf_get_status"为读卡器"rf_poll"后的状态信息
                    byte[] status = new byte[30];
                    st = URFCommon.rf_get_status(icdev, status);//获取设备状态

                    if (st == 0)
                    {
                        //REF rf_card: 读卡器对S50卡复位天线操作的函数.
                        uint TagType = 0;
                        st = URF.rf_card(icdev, cardmode, out TagType);//激活卡片

                        //"rf_load_key"和"rf_authentication"两个函数用来装入钥匙（把卡的密码装入机器）,和对卡读写操作的密码进行卡片内部扇区认证，如果用错了会导致该扇区被锁死。
                        byte[] pwd1 = new byte[12];
                        byte[] pwd2 = new byte[6];
                        pwd1 = System.Text.Encoding.ASCII.GetBytes("FFFFFFFFFFFF");//验证钥匙
                        URFCommon.a_hex(pwd1, pwd2, 12);

                        //装载密码，1==B密码，0==A密码。
                        st = URFCommon.rf_load_key(icdev, Convert.ToByte(1), sec, pwd2);
                        if(st == 0)//装载密码
                        {
                            st = URF.rf_authentication(icdev, 0, sec);//认证密码
                            if (st == 0)//如果为0的话，说明认证成功了，那你就可以对指定的扇区进行操作，如果非等于0，表示错误，具体错误代码参考API手册及URF.h
                            {

                                byte[] newSnr = new byte[16];//写入卡号
                                URFCommon.a_hex(System.Text.Encoding.ASCII.GetBytes(cardNo), newSnr, 32);
                                st = URF.rf_write(icdev, sec*4, newSnr);

                                //发卡 将卡号卡密钥改为默认值FFFFFFFFFFFF此款卡需要这么处理后才可重复写
                                byte[] newPwd = new byte[17];//新密钥
                                byte[] keyA = new byte[7];
                                byte[] controlBits = new byte[17];//控制位
                                byte[] keyB = new byte[7];
                                newPwd = System.Text.Encoding.ASCII.GetBytes(pwd);
                                URFCommon.a_hex(newPwd, keyA, 12);
                                
                                controlBits = System.Text.Encoding.ASCII.GetBytes("FFFFFFFFFFFF");//控制位
                                URFCommon.a_hex(controlBits, keyB, 12);

                                if (st == 0)
                                    st = URF.rf_changeb3(icdev, sec, keyA, 0, 0, 0, 1, 0x69, keyB);
                                if (st == 0)
                                {
                                    _result.Success = true;
                                    _result.Message = "发卡成功";
                                    st = URFCommon.rf_beep(icdev, 10);
                                }
                                else
                                {
                                    _result.Success = false;
                                    _result.Message = "发卡失败!";
                                }
                            }
                            else
                            {
                                _result.Success = false;
                                _result.Message = "认证密码失败";
                            }

                        }
                        else
                        {
                            _result.Success = false;
                            _result.Message = "装载密码失败";
                        }
                    }                        
                }
                else
                {
                    _result.Success = false;
                    _result.Message = "设备连接失败";
                }        
            }
            catch (Exception ex)
            {
                _result.Success = false;
                _result.Message = ex.Message;
            }
            finally
            {
                if (icdev > 0)//COM口退出后会把﻿icdev重置为0
                {
                    st = URFCommon.rf_exit((int)icdev);
                }
            }
            return _result;
        }


        public static IC4442Result URFReadCardNo(string pwd = "FFFFFFFFFFFF", Int16 port = 0, Int32 baud = 115200)
        {
            IC4442Result _result = new IC4442Result();
                      
            try
            {
                //"rf_init：读卡器初始化函数"为com口连接设备时的初始化函数，使用后用"rf_exit"函数退出
                icdev = URFCommon.rf_init(port, baud);//连接设备函数

                if (icdev > 0)
                {
                    //"rf_get_status"为读卡器"rf_poll"后的状态信息
                    byte[] status = new byte[30];
                    st = URFCommon.rf_get_status(icdev, status);//获取设备状态
                    if (st == 0)
                    {
                        //REF rf_card: 读卡器对S50卡复位天线操作的函数.
                        uint TagType = 0;
                        st = URF.rf_card(icdev, cardmode, out TagType);//激活卡片

                        //"rf_load_key"和"rf_authentication"两个函数用来装入钥匙（把卡的密码装入机器）,和对卡读写操作的密码进行卡片内部扇区认证，如果用错了会导致该扇区被锁死。
                        byte[] pwd1 = new byte[12];
                        byte[] pwd2 = new byte[6];
                        pwd1 = System.Text.Encoding.ASCII.GetBytes(pwd);//验证钥匙
                        URFCommon.a_hex(pwd1, pwd2, 12);

                        //装载密码，1==B密码，0==A密码。
                        st = URFCommon.rf_load_key(icdev, Convert.ToByte(1), sec, pwd2);
                        if (st == 0)//装载密码
                        {
                            st = URF.rf_authentication(icdev, 0, sec);//认证密码
                            if (st == 0)//如果为0的话，说明认证成功了，那你就可以对指定的扇区进行操作，如果非等于0，表示错误，具体错误代码参考API手册及URF.h
                            {

                                byte[] snr = new byte[16];
                                byte[] hexSnr = new byte[34];

                                byte[] sectorData1 = new byte[16];//扇区数据
                                byte[] sectorData1Hex = new byte[34];//扇区数据

                                byte[] controlData1 = new byte[16];//控制位
                                byte[] controlData1Hex = new byte[34];//控制位

                                byte[] sectorData2 = new byte[16];//扇区数据
                                byte[] sectorData2Hex = new byte[34];//扇区数据


                                st = URF.rf_read(icdev, sec*4, snr);
                                if (st == 0)
                                {
                                    //第一个读卡扇区
                                    st = URFCommon.rf_beep(icdev, 10);
                                    URFCommon.hex_a(snr, hexSnr, 16);
                                    string cardID = System.Text.Encoding.Default.GetString(hexSnr).TrimEnd('\0');
                                    if (!string.IsNullOrEmpty(cardID))
                                    {
                                        _result.Success = true;
                                        _result.Message = cardID;
                                    }
                                }
                                else
                                {
                                    _result.Success = false;
                                    _result.Message = "数据读取失败";
                                }                              

                            }
                            else
                            {
                                _result.Success = false;
                                _result.Message = "认证密码失败";
                            }
                        }
                        else
                        {
                            _result.Success = false;
                            _result.Message = "装载密码失败";
                        }
                    }                    
                }
                else
                {
                    _result.Success = false;
                    _result.Message = "设备连接失败";
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                _result.Success = false;
                _result.Message = "读卡时，应用程序发生异常！";
            }
            finally
            {
                if (icdev > 0)//COM口退出后会把﻿icdev重置为0
                {
                    st = URFCommon.rf_exit((int)icdev);
                }
            }
            return _result;
        }

    }

}
