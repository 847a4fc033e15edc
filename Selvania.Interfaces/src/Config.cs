using Selvania.Model;
using System.Collections.Generic;

namespace Selvania.Interfaces
{
    /// <summary>
    /// The switches kept on this machine.
    /// </summary>
    public interface ILocalConfigManager
    {
        /// <summary>
        /// Whether a switch is on; defaultValue when it is not set.
        /// </summary>
        bool IsEnabled(string groupCode, string configCode, bool defaultValue = false);

        /// <summary>
        /// Turns a switch on or off and saves it.
        /// </summary>
        ResultInfo<bool> UpdateIsEnabled(string groupCode, string configCode, bool isEnabled);
    }

    /// <summary>
    /// The shop's module configuration from the cloud.
    /// </summary>
    public interface IUserManager
    {
        /// <summary>
        /// The config detail of a module, or null.
        /// </summary>
        UserModuleConfigOnline GetUserConfigDetail(string module_code, string config_code);

        /// <summary>
        /// All config details of a module.
        /// </summary>
        List<UserModuleConfigOnline> GetUserConfigDetails(string module_code, string config_code);

        /// <summary>
        /// Whether a config is enabled; nullValue when it is missing.
        /// </summary>
        bool GetUserConfigIsEnable(string module_code, string config_code, bool nullValue = false);

        /// <summary>
        /// The value of a config; nullValue when it is missing.
        /// </summary>
        string GetUserConfigValue(string module_code, string config_code, string nullValue = "");

        /// <summary>
        /// The config detail of a module, created when missing.
        /// </summary>
        UserModuleConfigOnline GetOrCreateUserConfigDetail(string module_code, string config_code);
    }
}
