// Calls the bridge's exports as a native program does, against testManaged.dll.
#include "NativeToManagedBridge.h"

#include <iostream>
#include <tuple>

#define CHECK(condition) if (!(condition)) { std::cout << "  line " << __LINE__ << ": " #condition "\n"; return false; }

namespace
{
	const stdtstring dll = u"" TEST_MANAGED_DLL;

	bool operator==(const std::tm& a, const std::tm& b)
	{
		return std::tie(a.tm_year, a.tm_mon, a.tm_mday, a.tm_hour, a.tm_min, a.tm_sec) == std::tie(b.tm_year, b.tm_mon, b.tm_mday, b.tm_hour, b.tm_min, b.tm_sec);
	}

	template<typename T> bool is(const AnyType& value, const T& expected)
	{
		const T* held = boost::any_cast<T>(&value);
		return held && *held == expected;
	}

	bool contains(const stdtstring& text, const stdtstring& part)
	{
		return text.find(part) != stdtstring::npos;
	}

	std::tm testDate()
	{
		std::tm date{};
		date.tm_year = 68;
		date.tm_mon = 3;
		date.tm_mday = 1;
		date.tm_hour = 12;
		date.tm_min = 23;
		date.tm_sec = 15;
		return date;
	}

	void* create(const stdtstring& className, const AnyTypeArray& ctorParams = {})
	{
		stdtstring exceptionText;
		return CreateNetObjectW(dll, u"testManaged." + className, ctorParams, exceptionText);
	}

	AnyType property(void* object, const stdtstring& propertyName)
	{
		stdtstring exceptionText;
		AnyType value;
		GetNetObjectPropertyW(object, propertyName, value, exceptionText);
		return value;
	}

	// calls functionName on a new object of className, and releases it
	AnyType call(const stdtstring& className, const stdtstring& functionName, AnyTypeArray&& inputParameters = {})
	{
		stdtstring exceptionText;
		AnyType result;
		void* object = create(className);
		CallNetObjectW(object, functionName, inputParameters, result, exceptionText);
		ReleaseNetObjectW(object, exceptionText);
		return result;
	}

	// each TestClass1 function returns true for its value, and each TestClass2 function returns it
	const std::pair<stdtstring, AnyType> values[] = {
		{ u"TestBool", true }, { u"TestUInt8", uint8_t(254) }, { u"TestUInt16", uint16_t(65022) }, { u"TestUInt32", uint32_t(4292739054) },
		{ u"TestUInt64", uint64_t(17270384936861171694u) }, { u"TestInt8", int8_t(-123) }, { u"TestInt16", int16_t(-32700) },
		{ u"TestInt32", int32_t(-65700) }, { u"TestInt64", int64_t(-4294967296) }, { u"TestDouble", 47110815.12345679 },
		{ u"TestSingle", 4711.0815f }, { u"TestDateTime", testDate() }, { u"TestChar", u'ü' }, { u"TestString", stdtstring(u"äöüßÄÖÜ") },
		{ u"TestByteArray", ByteArray{ 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 } } };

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

	bool createWithArguments()
	{
		void* object = create(u"TestClass6", { stdtstring(u"six"), int32_t(6), testDate() });
		CHECK(is(property(object, u"Test1"), stdtstring(u"six")));
		CHECK(is(property(object, u"Test2"), int32_t(6)));
		CHECK(is(property(object, u"Test3"), testDate()));
		stdtstring exceptionText;
		return ReleaseNetObjectW(object, exceptionText);
	}

	bool valuesToNet()
	{
		for (auto& [function, value] : values)
		{
			CHECK(is(call(u"TestClass1", function, { value }), true));
		}
		CHECK(is(call(u"TestClass1", u"TestString", { std::string("äöüßÄÖÜ") }), true));
		return true;
	}

	bool valuesFromNet()
	{
		for (auto& [function, value] : values)
		{
			AnyType result = call(u"TestClass2", function);
			CHECK(result.type() == value.type() && is(call(u"TestClass1", function, { result }), true));
		}
		return true;
	}

	bool properties()
	{
		stdtstring exceptionText;
		void* object = create(u"TestClass3");
		CHECK(is(property(object, u"TestProperty"), stdtstring(u"world")));
		CHECK(SetNetObjectPropertyW(object, u"TestProperty", stdtstring(u"moon"), exceptionText));
		CHECK(is(property(object, u"TestProperty"), stdtstring(u"moon")));
		return ReleaseNetObjectW(object, exceptionText);
	}

	bool refAndOut()
	{
		stdtstring exceptionText;
		AnyType result;
		AnyTypeArray inputParameters{ stdtstring(u"in"), stdtstring(u"out"), AnyType() };
		void* object = create(u"TestClass4");
		CHECK(CallNetObjectW(object, u"GetSomeData", inputParameters, result, exceptionText));
		CHECK(is(result, stdtstring(u"out")));
		CHECK(is(inputParameters[0], stdtstring(u"in")));
		CHECK(is(inputParameters[1], stdtstring(u"inout")));
		CHECK(is(inputParameters[2], stdtstring(u"in")));
		return ReleaseNetObjectW(object, exceptionText);
	}

	bool stringArrays()
	{
		CHECK(is(call(u"TestClass7", u"join", { TStringArray{ u"a", u"b" }, stdtstring(u"-") }), stdtstring(u"a-b")));
		CHECK(is(call(u"TestClass7", u"join", { std::vector<std::string>{ "a", "b" }, stdtstring(u"-") }), stdtstring(u"a-b")));
		CHECK(is(call(u"TestClass7", u"split", { stdtstring(u"a-b"), stdtstring(u"-") }), TStringArray{ u"a", u"b" }));
		return true;
	}

	bool memberFailures()
	{
		stdtstring exceptionText;
		AnyType result;
		AnyTypeArray none, noFit{ int32_t(1) }, outsideTheMap{ 'x' };
		void* object = create(u"TestClass1");
		CHECK(!CallNetObjectW(object, u"NoSuchMethod", none, result, exceptionText));
		CHECK(contains(exceptionText, u"MissingMethodException"));
		CHECK(!CallNetObjectW(object, u"TestBool", noFit, result, exceptionText));
		CHECK(contains(exceptionText, u"MissingMethodException"));
		CHECK(!CallNetObjectW(object, u"TestBool", outsideTheMap, result, exceptionText));
		CHECK(contains(exceptionText, u"InvalidCastException"));
		CHECK(!GetNetObjectPropertyW(object, u"NoSuchProperty", result, exceptionText));
		CHECK(contains(exceptionText, u"NoSuchProperty"));
		CHECK(!SetNetObjectPropertyW(object, u"NoSuchProperty", true, exceptionText));
		CHECK(contains(exceptionText, u"NoSuchProperty"));
		return ReleaseNetObjectW(object, exceptionText);
	}

	bool staticCall()
	{
		stdtstring exceptionText;
		AnyType result;
		AnyTypeArray inputParameters{ stdtstring(u"flowers") };
		CHECK(CallNetClassW(dll, u"testManaged.TestClass5", u"AStaticFunction", inputParameters, result, exceptionText));
		CHECK(is(result, stdtstring(u"She gave me flowers")));
		return true;
	}

	bool staticProperty()
	{
		stdtstring exceptionText;
		AnyType result;
		CHECK(SetNetClassPropertyW(dll, u"testManaged.TestClass5", u"Test", stdtstring(u"static"), exceptionText));
		CHECK(GetNetClassPropertyW(dll, u"testManaged.TestClass5", u"Test", result, exceptionText));
		CHECK(is(result, stdtstring(u"static")));
		return true;
	}

	bool staticFailures()
	{
		stdtstring exceptionText;
		AnyType result;
		AnyTypeArray none;
		CHECK(!CallNetClassW(dll, u"testManaged.NoSuchClass", u"AStaticFunction", none, result, exceptionText));
		CHECK(contains(exceptionText, u"TypeLoadException"));
		CHECK(!CallNetClassW(dll, u"testManaged.TestClass5", u"NoSuchFunction", none, result, exceptionText));
		CHECK(contains(exceptionText, u"MissingMethodException"));
		CHECK(!GetNetClassPropertyW(dll, u"testManaged.TestClass5", u"NoSuchProperty", result, exceptionText));
		CHECK(contains(exceptionText, u"NoSuchProperty"));
		return true;
	}
}

int main()
{
	int passed = 0, failed = 0;
	for (auto [name, test] : { std::pair{ "create and release", createAndRelease }, { "create failure", createFailure },
		{ "create with arguments", createWithArguments }, { "values to .NET", valuesToNet }, { "values from .NET", valuesFromNet },
		{ "properties", properties }, { "ref and out", refAndOut }, { "string arrays", stringArrays }, { "member failures", memberFailures },
		{ "static call", staticCall }, { "static property", staticProperty }, { "static failures", staticFailures } })
	{
		bool ok = test();
		std::cout << (ok ? "passed: " : "FAILED: ") << name << "\n";
		(ok ? passed : failed)++;
	}
	std::cout << passed << " passed, " << failed << " failed\n";
	return failed != 0;
}
