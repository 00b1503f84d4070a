/*
 * Runs a database action and repeats it after a short pause when it fails with a SQL Server
 * timeout, within a deadline and a cap on attempts. Every other exception is rethrown, and so is a
 * timeout once the deadline has passed or the cap is reached. ExecuteObject applies the same rules
 * and also returns the function's result.
 */
using System;
using System.Data.SqlClient;
using System.Threading;

namespace MelneRex
{
    public static class RetryCode
    {
        public static void ExecuteVoid(Action action, int timeoutMs = (45*1000), int waitMs = 500, int maxRetries = 3) 
        {
            // The deadline runs from the first call and includes the pauses. It is checked only
            // after a failure, so an attempt in progress is never cut short.
            DateTime endTime = DateTime.Now.AddMilliseconds(timeoutMs);
            bool isRetry = false;

            int retryNum = 0;
            do
            {
                isRetry = false;

                try
                {
                    action();
                }
                catch (SqlException ex)
                {
                    // SqlClient reports a client-side timeout as number -2. With maxRetries 3,
                    // attempts 1 and 2 may retry because 0+1 and 1+1 are below 3, and a timeout on
                    // attempt 3 is thrown. A maxRetries of 1 or less allows a single attempt.
                    if (endTime > DateTime.Now && ex.Number == -2 && retryNum + 1 < maxRetries)
                    {
                        //Timeout Expired. SQL Server may be busy or network problem
                        Thread.Sleep(waitMs);
                        isRetry = true;
                    }
                    else
                        throw;
                }

                // Counted after every attempt; a successful attempt leaves isRetry false, which
                // ends the loop whatever the count.
                retryNum ++;
            } while (isRetry && retryNum < maxRetries);
        }

        public static object ExecuteObject(Func<object> f, int timeoutMs = (45 * 1000), int waitMs = 500, int maxRetries = 3)
        {
            // The loop exits only after a successful call, since every failure either retries or
            // rethrows, so this stays null only when f returns null.
            object retValue = null;

            DateTime endTime = DateTime.Now.AddMilliseconds(timeoutMs);
            bool isRetry = false;

            int retryNum = 0;
            do
            {
                isRetry = false;

                try
                {
                    retValue = f();
                }
                catch (SqlException ex)
                {
                    if (endTime > DateTime.Now && ex.Number == -2 && retryNum + 1 < maxRetries)
                    {
                        //Timeout Expired. SQL Server may be busy or network problem
                        Thread.Sleep(waitMs);
                        isRetry = true;
                        // With maxRetries 3, at most three attempts run; a timeout on the last one
                        // is thrown.
                        retryNum++;
                    }
                    else
                        throw;
                }
            } while (isRetry && retryNum < maxRetries);

            return retValue;
        }
    }
}
