/*
 * Checks whether a payload file may be used: the extension must match the configured one, its last
 * write must not be older than the expiry date, its size must not exceed the byte limit and, when
 * name checking is on, its name must be its CRC32 followed by the extension. getStream reports the
 * first failed check as a FileStatus. It hands back an open BufferedStream only on OK or a failed
 * name check, and the caller must close it.
 */
using System;
using System.IO;
using com.hp.btb.cee.util;

namespace com.hp.btb.cee.manager
{
	/// <summary>
	/// Summary description for FileReader.
	/// </summary>
	public class FileReader
	{
		public enum FileStatus : byte {OK=0, EXPIRED=1, OVERLIMIT=2, INVALID_EXT=3, INVALID_NAME=4};

		private DateTime mExpiryDate;
		private CRC32Util mCrcUtil=null;
		private string mValidExtension=null;
		private long mMaxFileSize=0;
		private bool mCheckNameFlag=false;

		public FileReader(string validExt, DateTime expiryDate, long maxFileSizeKB, bool checkName)
		{
			mValidExtension = validExt.ToLower();
			mExpiryDate = expiryDate;
			// The limit is given in KB and stored in bytes, so 100 becomes 102400.
			mMaxFileSize = maxFileSizeKB*1024;
			mCheckNameFlag = checkName;
			mCrcUtil = new CRC32Util();
		}

		public string ValidExt
		{
			get{return mValidExtension;}
		}

		public DateTime FileExpiryDate
		{
			get{return mExpiryDate;}
		}

		public long MaxFileSize
		{
			get{return mMaxFileSize;}
		}

		public bool CheckName
		{
			get{return mCheckNameFlag;}
		}

		public FileReader.FileStatus getStream(FileInfo fi, out BufferedStream bStream)
		{
			// Parameter
			bStream = null;

			// FileInfo.Extension includes the leading dot, which Substring(1) strips; both sides
			// are lower-cased, so ".CEE" matches "cee".
			if( !mValidExtension.Equals(fi.Extension.ToLower().Substring(1)) )
			{
				return FileStatus.INVALID_EXT;
			}
			else if( mExpiryDate > fi.LastWriteTime )
			{
				return FileStatus.EXPIRED;
			}
			else if( mMaxFileSize < fi.Length )
			{
				return FileStatus.OVERLIMIT;
			}
			
			FileReader.FileStatus retVal = FileStatus.OK;

			FileStream fStream=null;
			fStream = fi.Open(System.IO.FileMode.Open,System.IO.FileAccess.Read);

			// used BufferedStream to get the filestream.
			bStream = new BufferedStream(fStream);

			// The CRC is computed over the whole stream, then the stream is rewound so the caller
			// reads the file from its first byte.
			if( mCheckNameFlag )
			{
				long crc32=0;
				try
				{
					crc32 = mCrcUtil.getCRC32(bStream);
					bStream.Seek(0,SeekOrigin.Begin);
				}
				catch(Exception e)
				{
					if( bStream!=null )
						bStream.Close();
					if( fStream!= null )
						fStream.Close();
					LoggingUtil.writeLineError( "Error reading a file, " + fi.Name );
					throw e;
				}

				// The name comparison is case-sensitive against the decimal checksum, for example
				// "305419896.cee".
				if( !fi.Name.Equals(crc32 + "." + mValidExtension) )
				{
					if( bStream!=null )
						bStream.Close();
					if( fStream!= null )
						fStream.Close();
					retVal = FileStatus.INVALID_NAME;
				}
			}

			return retVal;
		}
	}
}
