// NativeToManagedBridge: create .NET objects from an assembly file, call their methods, read and
// write their properties, call static members, and release the objects. Each call returns false
// (CreateNetObjectW a null pointer) on failure, with the .NET exception's text in exceptionText.
#pragma once

#include <boost/any.hpp>
#include <cstdint>
#include <ctime>
#include <string>
#include <vector>

typedef std::u16string stdtstring;
typedef boost::any AnyType;
typedef std::vector<AnyType> AnyTypeArray;

// The values an AnyType carries to and from .NET, beside bool, the integer types of <cstdint>,
// float, double, char16_t (Char), stdtstring and std::string (String), and std::tm (DateTime):
typedef std::vector<uint8_t> ByteArray;       // byte[]
typedef std::vector<stdtstring> TStringArray; // string[]; std::vector<std::string> to .NET only

extern "C"
{
	void* CreateNetObjectW(const stdtstring& dllFileName, const stdtstring& className, const AnyTypeArray& ctorParams, stdtstring& exceptionText);
	bool ReleaseNetObjectW(void* pointerToManagedObject, stdtstring& exceptionText);
	bool CallNetObjectW(void* pointerToManagedObject, const stdtstring& functionName, AnyTypeArray& inputParameters, AnyType& result, stdtstring& exceptionText);
	bool GetNetObjectPropertyW(void* pointerToManagedObject, const stdtstring& propertyName, AnyType& result, stdtstring& exceptionText);
	bool SetNetObjectPropertyW(void* pointerToManagedObject, const stdtstring& propertyName, const AnyType& value, stdtstring& exceptionText);
	bool CallNetClassW(const stdtstring& dllFileName, const stdtstring& className, const stdtstring& functionName, AnyTypeArray& inputParameters, AnyType& result, stdtstring& exceptionText);
	bool GetNetClassPropertyW(const stdtstring& dllFileName, const stdtstring& className, const stdtstring& propertyName, AnyType& result, stdtstring& exceptionText);
	bool SetNetClassPropertyW(const stdtstring& dllFileName, const stdtstring& className, const stdtstring& propertyName, const AnyType& value, stdtstring& exceptionText);
}
