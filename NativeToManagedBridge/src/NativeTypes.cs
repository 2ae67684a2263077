using System.Runtime.InteropServices;

// Managed views of the native types that Module1 and the proxies reach by pointer. A type that C#
// creates on its own stack, or steps over in an array, has its size on 64-bit libstdc++.
namespace std
{
	// the wide string: std::u16string (stdtstring)
	[StructLayout(LayoutKind.Sequential, Size = 32)]
	internal struct wstring { }

	// std::string
	[StructLayout(LayoutKind.Sequential, Size = 32)]
	internal struct @string { }

	// std::vector<boost::any> (AnyTypeArray): first, last, end of storage
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct any_vector { }

	// the storage of std::vector<stdtstring>
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct ba { }

	// the storage of std::vector<std::string>
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct bb { }

	// the storage of std::vector<uint8_t>
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct bd { }

	// the storage of std::vector<boost::any>
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct cb { }

	// std::allocator<stdtstring>
	internal struct wstring_allocator { }

	// std::allocator<std::string>
	internal struct string_allocator { }

	/// <summary>
	/// Having no Size, this empty struct is one byte to C#, so it can only be reached through a
	/// pointer. Creating it on the stack or stepping over it in an array would not match the native
	/// object.
	/// </summary>
	internal struct exception { }

	internal struct bad_cast { }
}

namespace boost
{
	// boost::any (AnyType): a pointer to its holder
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct any { }

	internal struct bad_any_cast { }
}

/// <summary>
/// These runtime types, like the exception types above, have no native size given, so they too must
/// only be reached through a pointer.
/// </summary>
internal struct type_info { }

internal struct _EXCEPTION_POINTERS { }

internal struct _s__ThrowInfo { }
