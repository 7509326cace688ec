/// <summary>
/// Sixteen connection result codes; Ok is zero and each failure kind is nonzero.
/// </summary>
public enum ConnectionError
{
	Ok,
	WrongHost,
	WrongConnection,
	WrongChannel,
	NoResources,
	BadMessage,
	Timeout,
	MessageToLong,
	WrongOperation,
	VersionMismatch,
	CRCMismatch,
	DNSFailure,
	UnexpectedError,
	ClientError,
	ServerError,
	Cancelled
}
