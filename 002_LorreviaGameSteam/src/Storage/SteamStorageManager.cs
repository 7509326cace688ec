/*
 * Backs the game's storage interfaces with Steam remote storage. The manager hands out a device
 * for player one, the device opens player containers, and each container or machine file opens
 * SteamStream objects. A SteamStream holds the whole file in a MemoryStream and writes it back to
 * Steam only when closed or disposed. All Steam remote storage calls lock on the shared manager
 * instance, so files and streams from one manager never call Steam at the same time.
 */
using System;
using System.IO;
using System.Threading;

using Lorrevia.Game.Storage;
using Steamworks;

namespace Lorrevia.Game.Steam.Storage
{
	internal class SteamStorageManager : StorageManager
	{
		private SteamPlatformInterface platform;

		/// <summary>
		/// Assigns a new manager to the inherited static instance field.
		/// </summary>
		public static void Init(SteamPlatformInterface platform)
		{
			instance = new SteamStorageManager(platform);
		}

		public SteamStorageManager(SteamPlatformInterface spi)
		{
			platform = spi;
		}

		/// <summary>
		/// Machine storage passes isMachine true, so its saved streams are later forgotten by
		/// Steam's cloud sync.
		/// </summary>
		protected override IStorageFile OpenMachineStorage()
		{
			return new SteamStorageFile(this, true);
		}

		/// <summary>
		/// Only PlayerIndex.One gets a device. Any other player gets a null device through the
		/// handler. The handler runs before the method returns, and the method returns true in both
		/// cases.
		/// </summary>
		public override bool AskForStorageDevice(PlayerIndex who, Action<IStorageDevice, PlayerIndex> handler)
		{
			if( who == PlayerIndex.One )
			{
				// The gamer comes from PlatformInterface.Instance, not from the stored platform
				// field.
				ISignedInGamer gamer = PlatformInterface.Instance.GetGamer(who);
				IStorageDevice storeDevice = new SteamStorageDevice(gamer, this);
				setStorageDevice(who, storeDevice);

				if( handler != null )
					handler(storeDevice, who);
			}
			else
			{
				if( handler != null )
					handler(null, who);
			}

			return true;
		}
	}

	internal class SteamStorageDevice : IStorageDevice
	{
		private SteamStorageManager manager;
		private ISignedInGamer gamer;
		public SteamStorageManager Manager {
			get { return manager; }
		}

		public SteamStorageDevice(ISignedInGamer gamer, SteamStorageManager manager)
		{
			this.manager = manager;
			this.gamer = gamer;
		}

		/// <summary>
		/// A Steam device is reported as connected at all times.
		/// </summary>
		public bool IsConnected { get { return true; } }

		public IPlayerStorageFile OpenContainer()
		{
			return new SteamPlayerStorageFile(this);
		}

		public ISignedInGamer Gamer {
			get { return gamer; }
		}
	}

	internal class SteamStorageFile : IStorageFile
	{
		private SteamStorageManager storage;
		private bool isMachine;
		public SteamStorageManager Storage { get { return storage; } }

		public SteamStorageFile(SteamStorageManager storage, bool isMachine)
		{
			this.isMachine = isMachine;
			this.storage = storage;
		}

		/// <summary>
		/// First asks Steam directly. If that reports false, it tries an actual read and treats any
		/// positive byte count as proof that the file exists.
		/// </summary>
		public bool FileExists(string filename)
		{
			bool exists;
			lock( storage )
				exists = SteamRemoteStorage.FileExists(filename);

			if(exists)
				return true;

			// Check for the special case where FileExists, which doesn't see files when keys are absent, reports false, but the file is there.
			const int temporaryBufferSize = 1 * 1024 * 1024;
			// A fresh 1 MiB buffer is allocated on each fallback check. It is used only to see
			// whether the read returns any bytes.
			byte[] buffer = new byte[temporaryBufferSize];
			int resultSize;
			lock( storage )
				resultSize = SteamRemoteStorage.FileRead(filename, buffer, buffer.Length);
			buffer = null;

			if(resultSize > 0)
				return true;

			return false;
		}

		public bool DirectoryExists(string path)
		{
			// Directories always exist on Steam
			return true;
		}

		public void CreateDirectory(string path)
		{
			// Directories don't need to be created on the Steam file system
		}

		public Stream OpenFile(string filename, FileMode fileMode)
		{
			return new SteamStream(this, filename, fileMode, isMachine);
		}

		/// <summary>
		/// The result of FileDelete is ignored, so a failed delete goes unreported.
		/// </summary>
		public void DeleteFile(string filename)
		{
			UnityEngine.Debug.Log("Deleting file " + filename);
			lock( storage )
				SteamRemoteStorage.FileDelete(filename);
		}

		public void Dispose() {
		}
	}

	internal class SteamPlayerStorageFile : SteamStorageFile, IPlayerStorageFile
	{
		private SteamStorageDevice storageDevice;

		/// <summary>
		/// Player containers are non-machine, so their streams never call FileForget.
		/// </summary>
		public SteamPlayerStorageFile(SteamStorageDevice storageDevice) : base(storageDevice.Manager, false)
		{
			this.storageDevice = storageDevice;
		}

		public IStorageDevice StorageDevice
		{
			get {
				return storageDevice;
			}
		}
	}

	/// <summary>
	/// Close writes back only when saveContents is set. Create, CreateNew, Truncate and Append set
	/// it. Open and OpenOrCreate leave it false, so their writes stay in memory.
	/// </summary>
	public class SteamStream : Stream
	{
		private MemoryStream memoryStream;
		private string filename;
		private SteamStorageFile storageFile;
		/// <summary>
		/// SetDebug writes DebugPrefix plus a step marker here, if a Future was attached, to show
		/// how far Close has progressed.
		/// </summary>
		public Lorrevia.Utils.Future<string> DebugInfo;
		private bool saveContents;
		private bool isMachine;

		private bool closed = false;

		private void SetDebug(string value)
		{
			if (DebugInfo != null)
				DebugInfo.Value = DebugPrefix + value;
		}

		public string DebugPrefix = string.Empty;

		internal SteamStream(SteamStorageFile storageFile, string filename, FileMode fileMode, bool isMachine)
		{
			this.storageFile = storageFile;
			this.filename = filename;
			this.isMachine = isMachine;
			// The cases cover all six FileMode values, so memoryStream is always assigned unless
			// the constructor throws.
			switch( fileMode )
			{
				case FileMode.Create:
				case FileMode.CreateNew:
				case FileMode.Truncate:
				{
					memoryStream = new MemoryStream();
					saveContents = true;
					break;
				}
				case FileMode.Open:
				case FileMode.OpenOrCreate:
				case FileMode.Append:
				{
					int resultSize;
					int fileSize;
					byte[] buffer;
					lock( storageFile.Storage )
					{
						// The size query and the read share one lock, so no other locked call can
						// change the file between them.
						fileSize = SteamRemoteStorage.GetFileSize(filename);
						buffer = new byte[fileSize];
						resultSize = SteamRemoteStorage.FileRead(filename, buffer, fileSize);
					}
					// A zero-byte read is treated as a failed read and retried once with a larger
					// buffer. The buffer is twice the reported size but at least 10 MiB, so a
					// reported size of 0 still gets a 10 MiB buffer. A genuinely empty file
					// therefore throws here unless the mode is OpenOrCreate.
					if( resultSize == 0 )
					{
						Thread.Sleep(100);
						UnityEngine.Debug.LogWarning("Load failed for file " + filename + ", trying a bigger size!");
						// For example, a reported size of 6 MiB gives a 12 MiB buffer, while 1 KiB
						// gives 10 MiB.
						buffer = new byte[Math.Max(fileSize * 2, 10 * 1024 * 1024)];
						lock( storageFile.Storage )
							resultSize = SteamRemoteStorage.FileRead(filename, buffer, buffer.Length);
						if( resultSize <= 0 )
						{
							// An unreadable file opened with OpenOrCreate becomes an empty stream.
							// saveContents stays false here.
							if( fileMode == FileMode.OpenOrCreate )
							{
								memoryStream = new MemoryStream();
								break;
							}
							UnityEngine.Debug.LogError("Error loading file: " + filename);
							throw new Exception("Could not load Steam file " + filename);
						}
					}
					// This stream wraps the buffer with length resultSize and cannot grow. Append
					// replaces it with an expandable copy whose position ends at resultSize, so
					// later writes land after the existing data.
					memoryStream = new MemoryStream(buffer, 0, resultSize);
                    if( fileMode == FileMode.Append)
                    {
                        memoryStream = new MemoryStream();
                        memoryStream.Write(buffer, 0, resultSize);
                        saveContents = true;
                    }
					break;
				}
			}
		}

		public override bool CanRead
		{
			get { return memoryStream.CanRead; }
		}

		public override bool CanSeek
		{
			get { return memoryStream.CanSeek; }
		}

		public override bool CanWrite
		{
			get { return memoryStream.CanWrite; }
		}

		public override void Flush()
		{
			memoryStream.Flush();
		}

		public override long Length
		{
			get { return memoryStream.Length; }
		}

		public override long Position
		{
			get {
				return memoryStream.Position; }
			set {
				memoryStream.Position = value;
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return memoryStream.Read(buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return memoryStream.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			memoryStream.SetLength(value);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			memoryStream.Write(buffer, offset, count);
		}

		/// <summary>
		/// The closed flag makes the save run once. The save is an async write polled every 100 ms
		/// for up to 15 s, with a synchronous FileWrite as fallback. If both fail, it throws.
		/// Machine files are passed to FileForget only after a successful save.
		/// </summary>
		public override void Close()
		{
			if( !closed ) {
				SetDebug("SteamStream.Close1");
				closed = true;

				if( memoryStream != null) {
					SetDebug("SteamStream.Close2");

					if(saveContents)
					{
						byte[] data = memoryStream.ToArray();

						{
							CallResult<RemoteStorageFileWriteAsyncComplete_t> fileWriteResult;

                            UnityEngine.Debug.Log ("Saving " + data.Length + " bytes to file " + filename);

							fileWriteResult = CallResult<RemoteStorageFileWriteAsyncComplete_t>.Create();

							bool success = false;

							RemoteStorageFileWriteAsyncComplete_t result = new RemoteStorageFileWriteAsyncComplete_t();
							lock(storageFile.Storage)
							{
								// complete and result are set by the callback delegate. The loop
								// ends only when the Steam callback for this call is dispatched
								// elsewhere while this thread sleeps, or when the timeout hits.
								// The lock is held throughout, so other storage calls wait.
								bool complete = false;

								SteamAPICall_t writeCall = SteamRemoteStorage.FileWriteAsync(filename, data, (uint) data.Length);
								
								SteamPlatformInterface.SetCallResult<RemoteStorageFileWriteAsyncComplete_t>(writeCall, fileWriteResult, 1331,
								  delegate(RemoteStorageFileWriteAsyncComplete_t args, bool ioFailure)
								{
									result = args;
									complete = true;
								});


								System.Diagnostics.Stopwatch timeout = new System.Diagnostics.Stopwatch();
								timeout.Start();

								SetDebug("SteamStream.Close10");
								while(!complete) {
									Thread.Sleep(100);
									SetDebug("SteamStream.Close10_Wait");
									if(timeout.ElapsedMilliseconds > 15000)
									{
										UnityEngine.Debug.LogError("Timeout!");
										break;
									}
								}

								// After a timeout, result is still the default-constructed struct,
								// so its m_eResult is not a Steam answer.
								success = complete && result.m_eResult == EResult.k_EResultOK;

								SetDebug("SteamStream.Close12");
								fileWriteResult.Dispose();

								if(!success)
								{
									SetDebug("SteamStream.Close14");

									Thread.Sleep(100);


									SetDebug("SteamStream.Close15");
									// Non async write as fallback
									success = SteamRemoteStorage.FileWrite (filename, data, data.Length);
								}

								if (!success)
								{
									SetDebug("SteamStream.Close17");
									UnityEngine.Debug.LogError("Error saving file " + filename + ": " + result.m_eResult + " - Logged on Steam: " + SteamUser.BLoggedOn());
									// closed is already true, so a later Close or Dispose does not
									// retry the save. Dispose still releases the memory stream.
									throw new Exception("Could not save Steam file "+ filename + ": " + result.m_eResult);
								}

								if(isMachine)
									SteamRemoteStorage.FileForget(filename);
							}
						}
					}

					SetDebug("SteamStream.Close18");
					memoryStream.Close();
				}
			}

			SetDebug("SteamStream.Close19");

			base.Close();
		}

		/// <summary>
		/// Disposing an unclosed stream, for example at the end of a using block, runs Close first,
		/// so pending contents are saved or an exception is thrown before the memory stream is
		/// released.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( !closed )
				Close();
			if( memoryStream != null)
			{
				memoryStream.Dispose();
				memoryStream = null;
			}
			base.Dispose(disposing);
		}
	}
}
