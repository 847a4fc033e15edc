/*
 * Lists serial port names from the data of each value under the registry key
 * HKLM\Hardware\DeviceMap\SerialComm, which Windows fills for the serial devices present.
 */
using System;
using System.Collections.Generic;

namespace Selvania.Common
{
    public static class ComHelper
    {
        public static List<string> GetComList()
        {
            List<string> comList = new List<string>();
            //注册表
            Microsoft.Win32.RegistryKey RegCom
                = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Hardware\\DeviceMap\\SerialComm");


            // Returns an empty list when the key is absent or cannot be opened.
            if (RegCom == null)
            {
                return comList;
            }

            String[] sSubKeys = RegCom.GetValueNames();
            foreach (string sName in sSubKeys)
            {
                string sValue = (string)RegCom.GetValue(sName);
                comList.Add(sValue);
            }

            return comList;
        }
    }
}
