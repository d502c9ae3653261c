using ELRITOR.Helpers;
using Infrastructure.MemoryMaps.Func0x41;

namespace Helpers
{
    /// <summary>
    /// Limits of the ELRITOR device's functions by firmware version: a limit reads like the
    /// versions the program shows ("≥2.0.10", "≤2.0.9"). A function with no limit, or with a
    /// limit in no such form, is always there.
    /// </summary>
    public static class LimCheck
    {
        public static bool CheckFuncLim(string lim)
        {
            if (string.IsNullOrWhiteSpace(lim))
                return true;
            lim = lim.Trim();
            if (lim[0] != '≥' && lim[0] != '≤')
                return true;
            var limit = new VersionPo();
            limit.ParseVerFromString(lim);
            VersionPo device = ELRITOR.Model.HibiscusModels.DeviceModel.GetInstans().Version_CM;
            int cmp = FirmwareVersionChecker.Compare(new VersionPo(device.Major, device.Minor, device.Patch, 0u), limit);
            return lim[0] == '≥' ? cmp >= 0 : cmp <= 0;
        }
    }
}
