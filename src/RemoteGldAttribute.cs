/*
 * Attribute for structs, at most one per struct, carrying a single string in remoteGld.
 */
namespace ObroVik{
	using System;

	[AttributeUsage(AttributeTargets.Struct, AllowMultiple = false)]
	public class RemoteGldAttribute : Attribute
	{
	public readonly string remoteGld;
	
	public RemoteGldAttribute(string value)
	{
		remoteGld = value;
	}
		
}
}
