// Stand-in for Easy Save 3 (ES3, ES3File): keys and values kept as JSON in files under Application.persistentDataPath
// (relative paths are taken from there, absolute ones as given).
using System.Collections.Generic;
using System.IO;
using ES3Internal;

public static class ES3
{
    const string DefaultFile = "SaveFile.es3";

    public static void Save<T>(string key, T value)
    {
        var store = new ES3Store(DefaultFile, true);
        store.Save(key, value);
        store.Write();
    }

    // Throws KeyNotFoundException when the key (or the file) is missing.
    public static T Load<T>(string key) => new ES3Store(DefaultFile, true).Load<T>(key);

    public static T Load<T>(string key, T defaultValue)
    {
        var store = new ES3Store(DefaultFile, true);
        return store.KeyExists(key) ? store.Load<T>(key) : defaultValue;
    }

    public static bool KeyExists(string key) => FileExists(DefaultFile) && new ES3Store(DefaultFile, true).KeyExists(key);

    public static bool FileExists(string filePath) => File.Exists(ES3Store.FullPath(filePath));

    public static void DeleteKey(string key)
    {
        if (!FileExists(DefaultFile)) return;
        var store = new ES3Store(DefaultFile, true);
        store.DeleteKey(key);
        store.Write();
    }

    public static void DeleteFile(string filePath)
    {
        string path = ES3Store.FullPath(filePath);
        if (File.Exists(path)) File.Delete(path);
    }

    public static string[] GetKeys() => new ES3Store(DefaultFile, true).GetKeys();
}

// A file's keys and values held in memory: Save, Load and the rest work on the cache, Sync writes the file.
public class ES3File
{
    readonly ES3Store m_Store;

    // With syncWithFile, the file is read at once if it exists; a corrupt file throws from here.
    public ES3File(string filePath, bool syncWithFile)
    {
        m_Store = new ES3Store(filePath, syncWithFile);
    }

    public void Save<T>(string key, T value) => m_Store.Save(key, value);
    public T Load<T>(string key) => m_Store.Load<T>(key);
    public T Load<T>(string key, T defaultValue) => m_Store.KeyExists(key) ? m_Store.Load<T>(key) : defaultValue;
    public bool KeyExists(string key) => m_Store.KeyExists(key);
    public void DeleteKey(string key) => m_Store.DeleteKey(key);
    public void Clear() => m_Store.Clear();
    public string[] GetKeys() => m_Store.GetKeys();
    public void Sync() => m_Store.Write();
}
