// The key-value store: values kept in a file in the folder that the ZALTEFEN_DATA_DIR setting
// names (Zaltefen under the application-data folder when unset). Secure values are kept apart,
// in a file encrypted with ProtectedData. A deferred write stays in memory until the next
// persisted one writes the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Zaltefen;

internal partial class Module1
{
	private static string kvStoreFolder;
	private static readonly Dictionary<string, IntPtr> kvStores = new Dictionary<string, IntPtr>();

	private static string SQKVStoreFolder()
	{
		string folder = Environment.GetEnvironmentVariable("ZALTEFEN_DATA_DIR");
		return string.IsNullOrEmpty(folder) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Zaltefen") : folder;
	}

	private static string SQKVStoreFile(bool secure)
	{
		return Path.Combine(kvStoreFolder, secure ? "kvstore.secure" : "kvstore.txt");
	}

	// The store's dictionary, read from its file when first used or when the folder changed.
	private static unsafe _SQDictionary* SQKVStoreDictionary(bool secure)
	{
		string folder = SQKVStoreFolder();
		if (folder != kvStoreFolder)
		{
			foreach (IntPtr store in kvStores.Values)
			{
				SQObjectRelease((void*)store);
			}
			kvStores.Clear();
			kvStoreFolder = folder;
		}
		string file = SQKVStoreFile(secure);
		if (kvStores.TryGetValue(file, out IntPtr existing))
		{
			return (_SQDictionary*)existing;
		}
		_SQDictionary* dictionary = SQDictionaryCreate();
		kvStores[file] = (IntPtr)dictionary;
		if (File.Exists(file))
		{
			byte[] bytes = File.ReadAllBytes(file);
			if (secure)
			{
				bytes = ProtectedData.Unprotect(bytes, null, DataProtectionScope.CurrentUser);
			}
			foreach (string line in Encoding.UTF8.GetString(bytes).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] pair = line.Split(' ');
				_SQString* key = CLRConverters.CLRStringToSQString(Encoding.UTF8.GetString(Convert.FromBase64String(pair[0])));
				_SQString* value = CLRConverters.CLRStringToSQString(Encoding.UTF8.GetString(Convert.FromBase64String(pair[1])));
				SQDictionarySetObjectForKey(dictionary, value, key);
				SQObjectRelease(key);
				SQObjectRelease(value);
			}
		}
		return dictionary;
	}

	// Each entry a line: the key and the value in base64, a space between.
	private static unsafe void SQKVStorePersist(bool secure)
	{
		_SQDictionary* dictionary = SQKVStoreDictionary(secure);
		StringBuilder text = new StringBuilder();
		for (uint i = 0; i < SQDictionaryCount(dictionary); i++)
		{
			void* key = SQDictionaryKeyAtIndex(dictionary, i);
			text.Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(CLRConverters.SQStringToCLRString((_SQString*)key)))).Append(' ');
			text.Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(CLRConverters.SQStringToCLRString((_SQString*)SQDictionaryObjectForKey(dictionary, key))))).Append('\n');
		}
		byte[] bytes = Encoding.UTF8.GetBytes(text.ToString());
		if (secure)
		{
			bytes = ProtectedData.Protect(bytes, null, DataProtectionScope.CurrentUser);
		}
		Directory.CreateDirectory(kvStoreFolder);
		File.WriteAllBytes(SQKVStoreFile(secure), bytes);
	}

	// A null value removes the key.
	internal static unsafe void SQKVStoreSetValue(_SQString* key, _SQString* value, bool secure, bool deferPersist)
	{
		lock (kvStores)
		{
			_SQDictionary* dictionary = SQKVStoreDictionary(secure);
			if (value == null)
			{
				SQDictionaryRemoveObjectForKey(dictionary, key);
			}
			else
			{
				SQDictionarySetObjectForKey(dictionary, value, key);
			}
			if (!deferPersist)
			{
				SQKVStorePersist(secure);
			}
		}
	}

	// The stored string, owned by the store; null when the key has none.
	internal static unsafe _SQString* SQKVStoreGetValue(_SQString* key, bool secure)
	{
		lock (kvStores)
		{
			return (_SQString*)SQDictionaryObjectForKey(SQKVStoreDictionary(secure), key);
		}
	}

	// A list kept under a key, an entry a line; an empty list removes the key.
	internal static unsafe List<string> SQKVStoreGetLines(string key)
	{
		_SQString* storeKey = CLRConverters.CLRStringToSQString(key);
		string value = CLRConverters.SQStringToCLRString(SQKVStoreGetValue(storeKey, false));
		SQObjectRelease(storeKey);
		return new List<string>(value == null ? new string[0] : value.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
	}

	internal static unsafe void SQKVStoreSetLines(string key, List<string> lines)
	{
		_SQString* storeKey = CLRConverters.CLRStringToSQString(key), value = lines.Count == 0 ? null : CLRConverters.CLRStringToSQString(string.Join("\n", lines));
		SQKVStoreSetValue(storeKey, value, false, false);
		SQObjectRelease(storeKey);
		SQObjectRelease(value);
	}

	internal static unsafe void APConnectionControllerStoreValueInKVStore(__APConnectionController* controller, _SQString* key, _SQString* value, bool useSecure, bool deferPersist)
	{
		SQKVStoreSetValue(key, value, useSecure, deferPersist);
	}

	internal static unsafe _SQString* APConnectionControllerGetValueFromKVStoreAsString(__APConnectionController* controller, _SQString* key, bool useSecure)
	{
		return SQKVStoreGetValue(key, useSecure);
	}
}
