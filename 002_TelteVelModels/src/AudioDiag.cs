using System;

namespace TelteVel.Models
{
    /// <summary>
    /// One audio check session's diagnosis, shared by its pages (CommonUtils.AudioCheckObj, new with
    /// each test page): the driver repair's result and the Easy Fix report.
    /// </summary>
    class AudioDiag
    {
        /// <summary>Where the Easy Fix leaves its result: the product's TelteVel log folder (see CommonUtils.LogSessionResults).</summary>
        public static readonly string EasyFixResultFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
            + "\\MellaDor\\HP Support Framework\\Logs\\Application\\TelteVel\\ResultReport.xml";

        public bool RepairDriver()
        {
            CommonUtils.AudioDeviceDriverInstalled = new AudioDeviceDriver().UpdateDriver();
            return CommonUtils.AudioDeviceDriverInstalled;
        }

        /// <summary>
        /// Reads the Easy Fix result; the causes the Easy Fix resolves (volume, mute, audio service,
        /// disabled device) get the translated fixed and succeeded marks.
        /// </summary>
        public EasyFixResultReport ReadEasyFixReport()
        {
            var report = new EasyFixResultReport(EasyFixResultFile);
            report.FixLowLevelVolumeResult();
            report.FixApplicationMuteVolumeResult();
            report.FixAudioServiceResult();
            report.FixDisabledResult();
            return report;
        }
    }
}
