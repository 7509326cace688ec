using UnityEngine.Networking;

namespace Lorrevia.Game.Network.Transport
{
	/// <summary>
	/// A session's own transport under UNET.
	/// </summary>
	public interface ITransport
	{
		void RemoveConnection(NetworkConnection connection);
	}

	/// <summary>
	/// A UNET connection carried by a custom transport.
	/// </summary>
	public interface ICustomTransportConnection
	{
		/// <summary>
		/// Round trip in seconds.
		/// </summary>
		float Ping { get; }
	}
}
