// The static members of a class named by assembly file and class name.
internal class ManagedStaticProxy : ManagedProxyBase
{
	internal unsafe ManagedStaticProxy(std.wstring* dllFileName, std.wstring* className)
	{
		// target stays null, so every member is looked up as static.
		type = loadType(dllFileName, className);
	}
}
