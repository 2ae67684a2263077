// The static members of a class named by assembly file and class name.
internal class ManagedStaticProxy : ManagedProxyBase
{
	internal unsafe ManagedStaticProxy(std.ax* dllFileName, std.ax* className)
	{
		type = loadType(dllFileName, className);
	}
}
