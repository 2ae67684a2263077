// The native half of the bridge: starts Mono with NativeToManagedBridge.dll, which lies beside this
// library, forwards each export to the Module1 method of the same name, and defines the helpers that
// the managed half calls back through its DllImports.
#include "NativeToManagedBridge.h"

#include <dlfcn.h>
#include <mono/jit/jit.h>
#include <mono/metadata/assembly.h>
#include <tuple>

namespace
{
	// the types a boost::any may hold, in the order of ManagedProxyBase's kind
	typedef std::tuple<bool, uint8_t, uint16_t, uint32_t, uint64_t, int8_t, int16_t, int32_t, int64_t, float, double, std::tm, char16_t,
		stdtstring, std::string, ByteArray, TStringArray, std::vector<std::string>> ValueKinds;

	MonoClass* module1()
	{
		static MonoClass* loaded = [] {
			Dl_info info;
			dladdr(reinterpret_cast<void*>(&CreateNetObjectW), &info);
			std::string path = info.dli_fname;
			path = path.substr(0, path.rfind('/') + 1) + "NativeToManagedBridge.dll";
			MonoDomain* domain = mono_jit_init_version("NativeToManagedBridge", "v4.0.30319");
			MonoAssembly* assembly = mono_domain_assembly_open(domain, path.c_str());
			return mono_class_from_name(mono_assembly_get_image(assembly), "", "Module1");
		}();
		return loaded;
	}

	// calls the Module1 method through its unmanaged thunk: the managed signature and the exception it lets out
	template<typename R, typename... A> R callModule1(const char* name, A... arguments)
	{
		void* thunk = mono_method_get_unmanaged_thunk(mono_class_get_method_from_name(module1(), name, -1));
		MonoException* exception = nullptr;
		return reinterpret_cast<R (*)(A..., MonoException**)>(thunk)(arguments..., &exception);
	}

	// the index in ValueKinds of the type that value holds, and a pointer to it; -1 when it is empty
	template<size_t I = 0> int anyKind(const AnyType& value, const void** data)
	{
		if constexpr (I == std::tuple_size<ValueKinds>::value)
			return value.empty() ? -1 : int(I);
		else
		{
			*data = boost::any_cast<std::tuple_element_t<I, ValueKinds>>(&value);
			return *data ? int(I) : anyKind<I + 1>(value, data);
		}
	}

	template<size_t I = 0> void putKind(AnyType& target, int kind, const void* value)
	{
		if constexpr (I == std::tuple_size<ValueKinds>::value)
			target = AnyType();
		else if (kind == int(I))
			target = *static_cast<const std::tuple_element_t<I, ValueKinds>*>(value);
		else
			putKind<I + 1>(target, kind, value);
	}
}

void* CreateNetObjectW(const stdtstring& dllFileName, const stdtstring& className, const AnyTypeArray& ctorParams, stdtstring& exceptionText)
{
	return callModule1<void*>("CreateNetObjectW", &dllFileName, &className, &ctorParams, &exceptionText);
}

bool ReleaseNetObjectW(void* pointerToManagedObject, stdtstring& exceptionText)
{
	return callModule1<MonoBoolean>("ReleaseNetObjectW", pointerToManagedObject, &exceptionText);
}

bool CallNetObjectW(void* pointerToManagedObject, const stdtstring& functionName, AnyTypeArray& inputParameters, AnyType& result, stdtstring& exceptionText)
{
	return callModule1<MonoBoolean>("CallNetObjectW", pointerToManagedObject, &functionName, &inputParameters, &result, &exceptionText);
}

bool GetNetObjectPropertyW(void* pointerToManagedObject, const stdtstring& propertyName, AnyType& result, stdtstring& exceptionText)
{
	return callModule1<MonoBoolean>("GetNetObjectPropertyW", pointerToManagedObject, &propertyName, &result, &exceptionText);
}

bool SetNetObjectPropertyW(void* pointerToManagedObject, const stdtstring& propertyName, const AnyType& value, stdtstring& exceptionText)
{
	return callModule1<MonoBoolean>("SetNetObjectPropertyW", pointerToManagedObject, &propertyName, &value, &exceptionText);
}

bool CallNetClassW(const stdtstring& dllFileName, const stdtstring& className, const stdtstring& functionName, AnyTypeArray& inputParameters, AnyType& result, stdtstring& exceptionText)
{
	return callModule1<MonoBoolean>("CallNetClassW", &dllFileName, &className, &functionName, &inputParameters, &result, &exceptionText);
}

bool GetNetClassPropertyW(const stdtstring& dllFileName, const stdtstring& className, const stdtstring& propertyName, AnyType& result, stdtstring& exceptionText)
{
	return callModule1<MonoBoolean>("GetNetClassPropertyW", &dllFileName, &className, &propertyName, &result, &exceptionText);
}

bool SetNetClassPropertyW(const stdtstring& dllFileName, const stdtstring& className, const stdtstring& propertyName, const AnyType& value, stdtstring& exceptionText)
{
	return callModule1<MonoBoolean>("SetNetClassPropertyW", &dllFileName, &className, &propertyName, &value, &exceptionText);
}

// the entry points of Module1's and ManagedProxyBase's DllImports that the bridge reaches
extern "C"
{
	stdtstring* wstringConstruct(stdtstring* target, const char16_t* value)
	{
		return new (target) stdtstring(value);
	}

	void wstringDestruct(stdtstring* value)
	{
		value->~stdtstring();
	}

	stdtstring* wstringAssign(stdtstring* target, const stdtstring* value)
	{
		return &(*target = *value);
	}

	const char16_t* wstringData(const stdtstring* value)
	{
		return value->c_str();
	}

	const char* stringData(const std::string* value)
	{
		return value->c_str();
	}

	int anyGet(const AnyType* value, const void** data)
	{
		return anyKind(*value, data);
	}

	void anyPut(AnyType* target, int kind, const void* value)
	{
		putKind(*target, kind, value);
	}
}
