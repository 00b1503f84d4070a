/*
 * Runs actions under a named mutex, appends lines to the shared error log, and turns month numbers
 * into names. ExecuteWithinNamedMutex runs its action only if the mutex is taken within one
 * second. The error-log writers here and in AppErrors use the LansaLorErrorLog mutex, so they do
 * not write at the same time.
 */
namespace LansaLor.SWSCore {
    using System.IO;
    using System.Threading;
    using StructureMap;
    using System;
    using Authentication;
    using MelneRex;

    public class General {

        public static void ExecuteWithinLansaLorErrorLogMutex(Action action) {
            ExecuteWithinNamedMutex(action, "LansaLorErrorLog");
        }

        /// <summary>
        /// A named mutex is shared by every process on the machine that opens the same name. On
        /// timeout the action is skipped without notice, and the mutex is released only if it was
        /// acquired, so an exception from the action still frees it.
        /// </summary>
        public static void ExecuteWithinNamedMutex(Action action, string mutexName = "QualelixNamedMutex") {
            using (var namedMutex = new Mutex(false, mutexName)) {
                var acquired = false;
                try {
                    acquired = namedMutex.WaitOne(1000);
                    if (!acquired) {
                        return;
                    }
                    action.Invoke();
                } finally {
                    if (acquired) {
                        namedMutex.ReleaseMutex();
                    }
                }
            }
        }
        public static void AppendToErrorLog(string issue) {
            ExecuteWithinLansaLorErrorLogMutex(() => { 
                using (StreamWriter writer = new StreamWriter(Path.Combine(ObjectFactory.GetInstance<ILogDirectory>().GetPathToWritableLogDirectory(), "@ErrorLog.txt"), true)) {
                    writer.WriteLine(DateTime.Now + ": " + issue);
                    writer.Close();
                }
            });
        }

        /// <summary>
        /// Maps 1 to January through 12 to December; any other number, including 0, gives an empty
        /// string.
        /// </summary>
        public static string MonthName(int monthId) {
            switch (monthId) {
                case 1:
                    return "January";
                case 2:
                    return "February";
                case 3:
                    return "March";
                case 4:
                    return "April";
                case 5:
                    return "May";
                case 6:
                    return "June";
                case 7:
                    return "July";
                case 8:
                    return "August";
                case 9:
                    return "September";
                case 10:
                    return "October";
                case 11:
                    return "November";
                case 12:
                    return "December";
            }
            return string.Empty;
        }
    }
}
