using VELMENO;
using VELMENO.UnitTest;

namespace IcuTesting.WPF
{
    /// <summary>
    /// Test settings bound through ViewModelBase. ToSession copies all of them except CaptureMethod
    /// into an IcuConfigSession.
    /// </summary>
    public class IcuConfig : ViewModelBase
    {
        /// <summary>
        /// Defaults: checking enabled, a dialog on failure, passing tests not shown, and new tests
        /// not passed automatically.
        /// </summary>
        public IcuConfig(string testDirectory)
        {
            this.TestDirectory = testDirectory;
            this.OnFailShowDialog = true;
            this.OnPassShowTest = false;
            this.PassNewTests = false;
            this.IsEnabled = true;
            this.Check = true;
            this.CaptureMethod = 0;
        }

        internal IcuConfigSession ToSession()
        {
            return new IcuConfigSession
            {
                TestDirectory = this.TestDirectory,
                OnFailShowDialog = this.OnFailShowDialog,
                OnPassShowTest = this.OnPassShowTest,
                PassNewTests = this.PassNewTests,
                IsEnabled = this.IsEnabled,
                Check = this.Check
            };
        }
        private bool isEnabled;
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                isEnabled = value;
                Inv();
            }
        }

        private bool check;
        public bool Check
        {
            get
            {
                return check;
            }
            set
            {
                check = value;
                Inv();
            }
        }

        private int captureMethod;
        public int CaptureMethod
        {
            get
            {
                return captureMethod;
            }
            // Unlike the other setters, this one does not call Inv().
            set
            {
                captureMethod = value;
            }
        }

        private bool onFailShowDialog;
        public bool OnFailShowDialog
        {
            get
            {
                return onFailShowDialog;
            }
            set
            {
                onFailShowDialog = value;
                Inv();
            }
        }
        private bool onPassShowTest;
        public bool OnPassShowTest
        {
            get
            {
                return onPassShowTest;
            }
            set
            {
                onPassShowTest = value;
                Inv();
            }
        }
        private bool passNewTests;
        public bool PassNewTests
        {
            get
            {
                return passNewTests;
            }
            set
            {
                passNewTests = value;
                Inv();
            }
        }
        private string testDirectory;
        public string TestDirectory
        {
            get
            {
                return testDirectory;
            }
            set
            {
                testDirectory = value;
                Inv();
            }
        }
    }
}
