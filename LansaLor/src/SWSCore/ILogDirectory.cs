/*
 * Supplies the path of a log directory that can be written to.
 */
namespace LansaLor.SWSCore {
    public interface ILogDirectory {
        string GetPathToWritableLogDirectory();
    }
}
