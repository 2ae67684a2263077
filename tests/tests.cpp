// Calls the bridge's exports as a native program does, against testManaged.dll.
#include "NativeToManagedBridge.h"

#include <iostream>

#define CHECK(condition) if (!(condition)) { std::cout << "  line " << __LINE__ << ": " #condition "\n"; return false; }

namespace
{
	const stdtstring dll = u"" TEST_MANAGED_DLL;

	bool contains(const stdtstring& text, const stdtstring& part)
	{
		return text.find(part) != stdtstring::npos;
	}

	bool createAndRelease()
	{
		stdtstring exceptionText;
		void* object = CreateNetObjectW(dll, u"testManaged.TestClass3", {}, exceptionText);
		CHECK(object != nullptr);
		CHECK(ReleaseNetObjectW(object, exceptionText));
		return true;
	}

	bool createFailure()
	{
		stdtstring exceptionText;
		CHECK(CreateNetObjectW(dll, u"testManaged.NoSuchClass", {}, exceptionText) == nullptr);
		CHECK(contains(exceptionText, u"TypeLoadException"));
		CHECK(CreateNetObjectW(u"/no/such/assembly.dll", u"testManaged.TestClass3", {}, exceptionText) == nullptr);
		CHECK(contains(exceptionText, u"FileNotFoundException"));
		return true;
	}
}

int main()
{
	int passed = 0, failed = 0;
	for (auto [name, test] : { std::pair{ "create and release", createAndRelease }, { "create failure", createFailure } })
	{
		bool ok = test();
		std::cout << (ok ? "passed: " : "FAILED: ") << name << "\n";
		(ok ? passed : failed)++;
	}
	std::cout << passed << " passed, " << failed << " failed\n";
	return failed != 0;
}
