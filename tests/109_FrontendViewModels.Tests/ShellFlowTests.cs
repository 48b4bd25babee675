using System;
using System.Collections.Generic;
using Frontend;
using Frontend.ViewModels;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

namespace Frontend.ViewModels.Tests
{
    /// <summary>
    /// The wizard as the example host drives it: the engine's events become messages, the shell
    /// follows its flow table.
    /// </summary>
    public class ShellFlowTests
    {
        private readonly BurnEngine _engine = new BurnEngine();
        private readonly List<Type> _pages = new List<Type>();
        private readonly Host _host;

        public ShellFlowTests()
        {
            _host = new Host(_engine, "Example Product");
            _host.Shell.ActivationProcessed += (s, e) => _pages.Add(e.Item.GetType());
        }

        [Theory]
        [InlineData(PackageState.Present, typeof(AlreadyInstalledViewModel))]
        [InlineData(PackageState.Absent, typeof(LicenseAgreementPageViewModel))]
        public void Detect_ShowsThePageOfTheInstalledState(PackageState detected, Type expectedPage)
        {
            _engine.InstalledState = detected;

            _host.Start();
            _engine.RunPending();

            Assert.Equal(new[] { typeof(StartPageViewModel), expectedPage }, _pages);
            if (_host.Shell.ActiveItem is AlreadyInstalledViewModel installed)
            {
                Assert.Equal("Example Product is already installed", installed.PrimaryHeading);
            }
        }

        [Fact]
        public void AcceptingTheLicence_InstallsAndShowsSuccess()
        {
            var installing = RunToInstall();

            Assert.Equal(new[] { typeof(StartPageViewModel), typeof(LicenseAgreementPageViewModel), typeof(InstallingPageViewModel), typeof(SuccessPageViewModel) }, _pages);
            Assert.Equal(100, installing.ProgressPercentage);
            Assert.False(installing.IsProgressIndeterminate);
            Assert.True(_host.Shell.CloseCommand.CanExecute(null));
        }

        [Fact]
        public void FailedApply_ShowsErrorPageWithTheEngineMessage()
        {
            _engine.ApplyStatus = unchecked((int)0x80070643);

            RunToInstall();

            var error = Assert.IsType<ErrorPageViewModel>(_host.Shell.ActiveItem);
            Assert.Equal("Error 0x80070643", error.ErrorDescription);
            Assert.Equal("The installation of Example Product failed.", error.ErrorText);
        }

        private InstallingPageViewModel RunToInstall()
        {
            _host.Start();
            _engine.RunPending();
            var licence = Assert.IsType<LicenseAgreementPageViewModel>(_host.Shell.ActiveItem);

            licence.NextButton();
            Assert.Same(licence, _host.Shell.ActiveItem);

            licence.Agree = true;
            licence.NextButton();
            var installing = Assert.IsType<InstallingPageViewModel>(_host.Shell.ActiveItem);
            Assert.False(_host.Shell.CloseCommand.CanExecute(null));

            _engine.RunPending();
            return installing;
        }
    }
}
