// What a caller of the bridge does, against testManaged.dll: creates objects, reads a property,
// calls a method with ref and out arguments and a static method, and releases the objects.
#include "NativeToManagedBridge.h"

#include <cstdlib>
#include <iostream>

namespace
{
	const stdtstring dll = u"" TEST_MANAGED_DLL;
	stdtstring exceptionText;

	// the texts here are ASCII
	std::string text(const AnyType& value)
	{
		const stdtstring& held = boost::any_cast<const stdtstring&>(value);
		return std::string(held.begin(), held.end());
	}

	void check(bool succeeded)
	{
		if (!succeeded)
		{
			std::cout << text(exceptionText) << "\n";
			std::exit(1);
		}
	}
}

int main()
{
	std::tm date{};
	date.tm_year = 126;
	date.tm_mon = 11;
	date.tm_mday = 11;
	void* object6 = CreateNetObjectW(dll, u"testManaged.TestClass6", { stdtstring(u"six"), int32_t(6), date }, exceptionText);
	check(object6 != nullptr);
	AnyType value;
	check(GetNetObjectPropertyW(object6, u"Test1", value, exceptionText));
	std::cout << "TestClass6(\"six\", 6, 2026-12-11).Test1: " << text(value) << "\n";

	void* object4 = CreateNetObjectW(dll, u"testManaged.TestClass4", {}, exceptionText);
	check(object4 != nullptr);
	AnyTypeArray parameters{ stdtstring(u"in"), stdtstring(u"out"), AnyType() };
	check(CallNetObjectW(object4, u"GetSomeData", parameters, value, exceptionText));
	std::cout << "TestClass4.GetSomeData(\"in\", ref \"out\", out _): returns " << text(value)
		<< ", ref: " << text(parameters[1]) << ", out: " << text(parameters[2]) << "\n";

	AnyTypeArray give{ stdtstring(u"flowers") };
	check(CallNetClassW(dll, u"testManaged.TestClass5", u"AStaticFunction", give, value, exceptionText));
	std::cout << "TestClass5.AStaticFunction(\"flowers\"): " << text(value) << "\n";

	check(ReleaseNetObjectW(object6, exceptionText) && ReleaseNetObjectW(object4, exceptionText));
	std::cout << "released both objects\n";
}
