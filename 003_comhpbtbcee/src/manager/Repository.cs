/*
 * Serves a directory of payload files to the sender, one file at a time, and trims the directory
 * to a size limit. getNextPayload walks a list of files sorted oldest first, using a cursor that
 * is left one past the file it last returned. deleteCurrFile depends on that cursor, so it must be
 * called after the getNextPayload that returned the file and before the next call. cleanup deletes
 * files the FileReader rejects, then deletes the oldest valid files until the total fits the
 * limit.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;

using com.hp.btb.cee.util;

namespace com.hp.btb.cee.manager
{
	/// <summary>
	/// Summary description for Repository.
	/// </summary>
	public class Repository
	{
		private const string PAYLOAD_ELEMENT_NAME = "payload";

		private string mPath = null;
		private DirectoryInfo mDi = null;
		private ArrayList mCurrFileList=null;
		private int mCurrFileListIndex=0;
		private FileReader mFReader = null;
		private long mMaxSize = 0;

		public Repository(string path, FileReader fReader, int maxSizeKB)
		{
			try
			{
				// Casting before multiplying keeps large KB values from overflowing int; 3,000,000
				// KB becomes 3,072,000,000 bytes.
				mMaxSize = (long)maxSizeKB * 1024;
				mPath = Environment.ExpandEnvironmentVariables(path);
				mDi = new DirectoryInfo(mPath);
				mFReader = fReader;
			}
			catch( Exception e )
			{
				throw new InvalidRepositoryException ("Error creating repository: " + e.Message); 
			}
		}

		public XmlNode getNextPayload()
		{
			XmlNode retVal = null;
			
			if( mDi.Exists )
			{
				// The list is built only when none is cached, so files written later are not seen
				// until reset clears it.
				if( mCurrFileList == null )
				{
					// start from the first.
					mCurrFileList = getSortedFileInfoList();
					mCurrFileListIndex = 0;
				}

				if( mCurrFileListIndex < mCurrFileList.Count )
				{
					FileInfo fInfo = null;
					FileReader.FileStatus fStatus;
					BufferedStream fStream = null;
					// The loop stops at the first file that yields a payload; rejected, deleted or
					// failing files are passed over and still advance the cursor.
					for( int i=mCurrFileListIndex; i<mCurrFileList.Count && retVal==null; i++ )
					{
						try
						{
							retVal = null;
							fInfo = (FileInfo)mCurrFileList[i];
							fStatus = mFReader.getStream(fInfo, out fStream);
							if( FileReader.FileStatus.OK == fStatus )
							{
								XmlDocument xDoc = new XmlDocument();
								xDoc.Load(fStream);
								XmlNodeList paylodNodeList = xDoc.GetElementsByTagName(PAYLOAD_ELEMENT_NAME);
								// A well-formed file with no payload element gives null here, so
								// the loop moves on to the next file.
								retVal = paylodNodeList[0];
								LoggingUtil.writeLineInfo("Retrieving payload for " + fInfo.Name);
							}
							else if(	FileReader.FileStatus.EXPIRED == fStatus ||
										FileReader.FileStatus.OVERLIMIT == fStatus ||
										FileReader.FileStatus.INVALID_NAME == fStatus )
							{
								LoggingUtil.writeLineWarning( "Deleting a file, " + fInfo.Name + ": status="+fStatus );
								deleteFile(fInfo);
							}
							else // INVALID_EXT
							{
								LoggingUtil.writeLineWarning( "Invalid file, " + fInfo.Name + ": status="+fStatus );
							}
						}
						catch(XmlException)
						{
							LoggingUtil.writeLineWarning( "Deleting a file, " + fInfo.Name + ": status=invalid content" );
							// The stream is closed before deletion so the open handle does not
							// block removing the unparsable file.
							fStream.Close();
							deleteFile(fInfo);
						}
						catch(Exception e)
						{
							LoggingUtil.writeLineError( "Error while processing a file, " + fInfo.Name + ": " + e.ToString() );
						}
						finally
						{
							if( fStream!=null )
								fStream.Close();
							// The cursor is incremented for every file tried, so after a payload
							// from list position 2 it is 3, and deleteCurrFile deletes position 2.
							mCurrFileListIndex++;
						}
					}
				}
				else
				{
					// Once the list is used up, this call returns null, and the next call rescans
					// the directory from the oldest file.
					reset();
				}
			}
			else
			{
				LoggingUtil.writeLineError("Directory , " + mDi.FullName + ", doesn't exist");
			}
			
			return retVal;
		}

		public void reset()
		{
			// A cursor of -1 makes deleteCurrFile do nothing until getNextPayload rebuilds the
			// list and sets the cursor back to 0.
			mCurrFileListIndex=-1;
			mCurrFileList=null;
		}

		public void deleteCurrFile()
		{
			int idx = mCurrFileListIndex -1;
			if( idx>=0 && idx<mCurrFileList.Count )
			{
				FileInfo fInfo = (FileInfo)mCurrFileList[idx];
				LoggingUtil.writeLineInfo( "Delete current file, " + fInfo.Name );
				deleteFile((FileInfo)mCurrFileList[idx]);
			}
		}	

		// need to remove files exceeding maxsize.
		public void cleanup()
		{
			LoggingUtil.writeLineInfo( "Clean repository " + mPath );
			
			if( mDi.Exists )
			{
				// Resetting first means a later getNextPayload rescans and does not reuse entries
				// this pass may delete.
				reset();
				long dirSize=0;
				ArrayList validList = new ArrayList();
				ArrayList fileList = getSortedFileInfoList();
				
				if( fileList.Count>0 )
				{
					FileInfo fInfo = null;
					FileReader.FileStatus fStatus;
					BufferedStream fStream = null;
					for( int i=0; i<fileList.Count; i++ )
					{
						try
						{
							fInfo = (FileInfo)fileList[i];
							fStatus = mFReader.getStream(fInfo, out fStream);

							if( fStatus == FileReader.FileStatus.OK )
							{
								fStream.Close();
								dirSize+=fInfo.Length;
								validList.Add(fInfo);
								
							}
							else if(	FileReader.FileStatus.EXPIRED == fStatus ||
										FileReader.FileStatus.OVERLIMIT == fStatus ||
										FileReader.FileStatus.INVALID_NAME == fStatus )
							{
								LoggingUtil.writeLineInfo( "Deleting a file, " + fInfo.Name + ": status="+fStatus );
								deleteFile(fInfo);
							}
						}
						catch( Exception e )
						{
							LoggingUtil.writeLineError("Error processing a file, " + fInfo.Name + ": " + e.Message);
						}
						finally
						{
							if( fStream!=null )
								fStream.Close();
						}
					}

					long indivSize=0;
					FileInfo fi=null;
					LoggingUtil.writeLineInfo("size=" + dirSize + "|max=" + mMaxSize);
					// validList is oldest first, so the oldest files go first; with a 1024-byte
					// limit and files of 600, 500 and 400 bytes (1500), only the 600-byte file is
					// deleted, which leaves 900.
					for( int i=0; i<validList.Count && dirSize>mMaxSize; i++ )
					{
						fi = (FileInfo)validList[i];
						indivSize = fi.Length;
						try
						{
							deleteFile(fi);
							dirSize -= indivSize;
						}
						catch( Exception e )
						{
							LoggingUtil.writeLineError("Error deleting a file, " + fInfo.Name + ": " + e.Message);
						}
					}
				}
			}
			else
			{
				LoggingUtil.writeLineError("Directory , " + mDi.FullName + ", doesn't exist");
			}
		}

		private void deleteFile(FileInfo fi)
		{
			try
			{
				// Only files whose extension exactly matches the lower-case valid extension are
				// removed.
				if( mFReader.ValidExt.Equals(fi.Extension.Substring(1)) )
				{
                    if ((fi.Attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
                    {
                        // XOR clears the read-only bit, which is known to be set here, so that
                        // Delete can succeed.
                        fi.Attributes = fi.Attributes ^ System.IO.FileAttributes.ReadOnly;
                    }
					fi.Delete();
				}
				else
				{
					LoggingUtil.writeLineError( "Cannot delete invalid file, " + fi.Name ); 
				}
			}
			catch(Exception e)
			{
				LoggingUtil.writeLineError( "Error deleting a file, " + fi.Name + ": " + e.ToString() ); 
			}
		}

		private ArrayList getSortedFileInfoList()
		{
			ArrayList retVal = null;
			try
			{
				// On any error this returns null instead of a list.
				FileInfo[] fis = mDi.GetFiles("*." + mFReader.ValidExt);
				if( null != fis )
				{
					retVal = new ArrayList();
					for( int i=0; i<fis.Length; i++)
					{
						retVal.Add( fis[i] );
					}
					retVal.Sort(new FileComparer());
				}
			}
			catch( Exception e )
			{
				LoggingUtil.writeLineError("Error sorting files: " + e.ToString());
			}
			return retVal;
		}

		/// <summary>
		/// Orders files by ascending last write time, so the oldest comes first and equal times
		/// compare as equal.
		/// </summary>
		private class FileComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				int retVal=0;
				FileInfo fX = (FileInfo)x;
				FileInfo fY = (FileInfo)y;
				if( fX.LastWriteTime == fY.LastWriteTime )
					retVal = 0;
				else if( fX.LastWriteTime > fY.LastWriteTime )
					retVal = 1;
				else
					retVal = -1;
				return retVal;
			}
		}
	}
}
