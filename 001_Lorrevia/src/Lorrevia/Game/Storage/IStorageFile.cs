using System;
using System.IO;

namespace Lorrevia.Game.Storage
{
	/// <summary>
	/// A storage container: files addressed by relative path. Disposed when the operation that
	/// opened it ends.
	/// </summary>
	public interface IStorageFile : IDisposable
	{
		bool FileExists(string filename);
		Stream OpenFile(string filename, FileMode fileMode);
		void CreateDirectory(string path);
	}

	/// <summary>
	/// A container on a player's storage device.
	/// </summary>
	public interface IPlayerStorageFile : IStorageFile
	{
		bool DirectoryExists(string path);
		void DeleteFile(string filename);
	}

	/// <summary>
	/// Where a signed-in gamer's files live.
	/// </summary>
	public interface IStorageDevice
	{
		ISignedInGamer Gamer { get; }
		bool IsConnected { get; }
		IPlayerStorageFile OpenContainer();
	}
}
