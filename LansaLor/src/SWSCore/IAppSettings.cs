/*
 * Reads typed settings by key, each with a fallback default value.
 */
namespace LansaLor.SWSCore {
    public interface IAppSettings {
        string GetString(string key, string defaultValue = "");
        bool GetBool(string key, bool defaultValue = false);
        int GetInt(string key, int defaultValue = 0);
    }
}
