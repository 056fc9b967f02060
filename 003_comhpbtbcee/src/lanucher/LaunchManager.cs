using System;
using System.Text;
using System.Runtime.InteropServices;
using com.hp.btb.cee.util;

namespace com.hp.btb.cee.lanucher
{
    public class LaunchManager
    {
        #region Data Members
        const int MDL_STR = 256;
        const int MAX_STR = 1024;
        #endregion

        #region DllImport
        [DllImport("CeeUtil.dll")]
        private static extern bool _startBitsJob
        (
            String _path_url, // http URL
            String _path_remoute_file, // Temp File: http -> _path_remoute_file 
            String _path_exe, // path
            String _job_name, // bits name --> cmdId             
            String _param_exe // inner param
        );

        [DllImport("CeeUtil.dll")]
        private static extern bool _startSchedulerJob
        (
            String _path_exe, // path
            String _job_name, // bits name                  
            String _param_exe,// inner param
            int _year, // year 
            int _month, // month
            int _day, // day
            int _hour, // hour
            int _minute // minute
        );

        [DllImport("CeeUtil.dll")]
        private static extern bool _cleanBitsJob(
            String job_name_id, 
            StringBuilder objSBDescription,
            ref int _error_code
        );

        [DllImport("CeeUtil.dll")]
        private static extern bool _cleanSchedulerJob(
            String job_name_id
        );
        
        [DllImport("CeeUtil.dll")]
        private static extern bool _isBitsJobRun(
            String _job_name_id
        );

        [DllImport("CeeUtil.dll")]
        private static extern bool _isSchedulerJobRun(
            String _job_name_id
        );
        #endregion
        
        #region Public method

        /// <summary>
        /// Default Constructor
        /// </summary>
        public LaunchManager()
        {

        }

        /// Launch the application through a BITS job once the download completes
        /// <param name="_http_url"></param>
        /// <param name="job_name_id"></param>
        /// <returns></returns>
        public bool launchOnConnect(
            string job_name_id,
            string _http_url, 
            string _param_exe)
        {
            // Full path of the running executable, handed to the native job so that it relaunches
            // this program.
            string strAppPath = AppDomain.CurrentDomain.BaseDirectory + AppDomain.CurrentDomain.FriendlyName;
            // The download target is a fixed file under the user profile, reused by every job.
            string strTempPath = Environment.GetEnvironmentVariable("USERPROFILE") + "\\hpTemp.txt";

            // The job name identifies the job for the later cancel and status calls.
            return _startBitsJob(_http_url, strTempPath, strAppPath, job_name_id, _param_exe);
        }

        /// Launch the application at given time
        /// <param name="objDT">Start Launch Date</param>
        /// <param name="job_name_id"></param>
        /// <returns></returns>
        public bool launchOnScheduler(
            string job_name_id,
            DateTime objDT, 
            string _param_exe)
        {
            string strAppPath = AppDomain.CurrentDomain.BaseDirectory + AppDomain.CurrentDomain.FriendlyName;

            // Only minute precision is passed. Seconds and the DateTime kind are dropped.
            return _startSchedulerJob(strAppPath, job_name_id, _param_exe, objDT.Year, objDT.Month, objDT.Day, objDT.Hour, objDT.Minute);
        }

        public bool cancelOnConnect(
            string job_name_id,
            ref string _error_description,
            ref int _error_code
        )
        {
            bool bResult = false;
            // Capacity of the buffer the native call may fill with an error description.
            StringBuilder objSBDescription = new StringBuilder(MDL_STR);

            // The description is read and logged only when the native clean call fails.
            if ( !(bResult = _cleanBitsJob(job_name_id, objSBDescription, ref _error_code)))
            {
                _error_description = objSBDescription.ToString();
                LoggingUtil.writeLineError(" ERROR ! Description : " + _error_description + " Code : " + _error_code);
            }

            return bResult;
        }

        public bool cancelOnScheduler(
            string job_name_id
        )
        {
            return _cleanSchedulerJob(job_name_id);
        }

        /// <summary>
        /// Determines whether the BITS job is running. 
        /// </summary>
        /// <param name="_job_name_id">The job_name_id.</param>
        /// <returns>
        /// 	<c>true</c> if the bits job is running; otherwise, <c>false</c>.
        /// </returns>
        public bool hasOnConnect(
            string _job_name_id
        )
        {
            return _isBitsJobRun(_job_name_id);
        }

        /// <summary>
        /// Determines whether the scheduler job is running. 
        /// </summary>
        /// <param name="_job_name_id">The job_name_id.</param>
        /// <returns>
        /// 	<c>true</c> if the schedule job is running; otherwise, <c>false</c>.
        /// </returns>
        public bool hasOnScheduler(
            string _job_name_id
        )
        {
            return _isSchedulerJobRun(_job_name_id);
        }

        /// <summary>
        /// Cancels both the BITS job and the scheduler job. 
        /// </summary>
        public void cancelAll(string _job_name_bits_id, string _job_name_scheduler_id)
        {
            int iErrCode = 0;
            string strResult = null;

            cancelOnConnect(_job_name_bits_id, ref strResult, ref iErrCode);
            _cleanSchedulerJob(_job_name_scheduler_id);
        }
        #endregion
    }
}
