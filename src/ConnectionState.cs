using System.Data;

/// <summary>
/// Summary description for ConnectionState.
/// </summary>
public enum ConnectionState { 
	/// <summary>
	/// Two states only; nothing in between, such as connecting.
	/// </summary>
	Connected,
	NotConneced
}
