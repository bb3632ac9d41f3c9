using Xunit;

// The language is process-wide and the forms share one X connection, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElonaBackup.Tests
{
    public class StartTests
    {
        [Fact]
        public void LanguageFollowsTheCulture()
        {
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ja-JP");
                TelriRa.LocalizedString.SetLang();
                Assert.Equal("日本語", TelriRa.LocalizedString.LANG("English", "日本語"));

                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                TelriRa.LocalizedString.SetLang();
                Assert.Equal("English", TelriRa.LocalizedString.LANG("English", "日本語"));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                TelriRa.LocalizedString.SetLang(TelriRa.LocalizedString.LANG_ID.ENGLISH);
            }
        }

        // Under Mono a named mutex does not reach another process, so the second instance is
        // asked from another thread.
        private static bool IsAlreadyRunningOnAnotherThread(string name)
        {
            bool running = false;
            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                using(TelriRa.MutexManager other = new TelriRa.MutexManager(name))
                {
                    running = other.IsAlreadyRunning();
                }
            });
            thread.Start();
            thread.Join();
            return running;
        }

        [Fact]
        public void SecondInstanceIsRefusedWhileTheFirstRuns()
        {
            string name = "ElonaBackup.Tests." + System.Guid.NewGuid();
            TelriRa.MutexManager first = new TelriRa.MutexManager(name);
            Assert.False(first.IsAlreadyRunning());
            Assert.True(IsAlreadyRunningOnAnotherThread(name));
            first.Dispose();
            Assert.False(IsAlreadyRunningOnAnotherThread(name));
        }

        // A finalizer runs on its own thread, which does not own the mutex; under Mono an
        // exception there ends the process.
        [Fact]
        public void FinalizersLeaveTheMutexToItsOwnerThread()
        {
            TelriRa.MutexManager first = new TelriRa.MutexManager("ElonaBackup.Tests." + System.Guid.NewGuid());
            DisposableObjects disposable_objects = new DisposableObjects() { mutex_manager = first };
            Assert.False(first.IsAlreadyRunning());
            System.Exception thrown = null;
            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                try
                {
                    foreach(object finalized in new object[] { disposable_objects, first })
                    {
                        finalized.GetType().GetMethod("Finalize", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(finalized, null);
                    }
                }
                catch(System.Reflection.TargetInvocationException e)
                {
                    thrown = e.InnerException;
                }
            });
            thread.Start();
            thread.Join();
            Assert.Null(thrown);
        }
    }
}
