using System;
using System.IO;
using System.Reflection;
using datalib;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs through the stand-in amtlit.dll in the test folder, which the upgrade test replaces, so
    /// both share one collection and never run at the same time.
    /// </summary>
    [Collection("amtlit.dll")]
    public class ValidataTests
    {
        private const string TIMEURL = "http://127.0.0.1:9/time";
        private const string FOLDER = "/tmp/validata";

        [Fact]
        public void RegistrationIsRefused()
        {
            // CheckRegister's refusal is expected as TOVER, while the register calls expect FAIL.
            Assert.Equal(Validata.TOVER, Validata.CheckRegister(TIMEURL, "http://127.0.0.1:9/check", FOLDER));
            Assert.Equal(Validata.FAIL, Validata.RegisterApp(TIMEURL, "http://127.0.0.1:9/register", FOLDER, "KEY", "name", "a@b.c"));
            Assert.Equal(Validata.FAIL, Validata.RegisterDll("http://127.0.0.1:9/registerdll", FOLDER, "KEY", "name", "a@b.c"));
        }

        [Fact]
        public void TrialHasNoTriesAndPluginsAreRefused()
        {
            Assert.Equal(0, Validata.GetWelrivexCountForTry());
            Assert.Equal(Validata.FAIL, Validata.InstallATryPlugin(TIMEURL, FOLDER, "plugin1"));
            Assert.Equal(Validata.FAIL, Validata.RemoveAPlugin(FOLDER, "plugin1"));
        }

        [Fact]
        public void GetSNForwardsTheComponentsSerial()
        {
            Type component = Assembly.Load(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "amtlit.dll"))).GetType("amtlit.Amtlit");
            object serial = component.GetMethod("GetSN").Invoke(Activator.CreateInstance(component), new object[] { FOLDER });
            Assert.Equal(serial, Validata.GetSN(FOLDER));
        }
    }
}
