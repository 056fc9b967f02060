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

        /// <summary>Null until the user asked for the driver repair.</summary>
        public bool? DriverRepairSucceeded { get; private set; }

        public EasyFixResultReport EasyFixReport { get; private set; }

        public bool RepairDriver()
        {
            DriverRepairSucceeded = new AudioDeviceDriver().UpdateDriver();
            CommonUtils.AudioDeviceDriverInstalled = DriverRepairSucceeded.Value;
            return DriverRepairSucceeded.Value;
        }

        /// <summary>
        /// Reads the Easy Fix result; the causes the Easy Fix resolves (volume, mute, audio service,
        /// disabled device) get the translated fixed and succeeded marks.
        /// </summary>
        public EasyFixResultReport ReadEasyFixReport()
        {
            EasyFixReport = new EasyFixResultReport(EasyFixResultFile);
            EasyFixReport.FixLowLevelVolumeResult();
            EasyFixReport.FixApplicationMuteVolumeResult();
            EasyFixReport.FixAudioServiceResult();
            EasyFixReport.FixDisabledResult();
            return EasyFixReport;
        }
    }
}
