/*
 * Exposes a read-only version string for the application.
 */
namespace LansaLor.SWSCore {
    public interface IVersionSettings {
        string Version { get; }
    }
}
