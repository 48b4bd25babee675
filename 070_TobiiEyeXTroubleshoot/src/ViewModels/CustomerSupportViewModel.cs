/*
 * Drives the contact-support form. It collects email, subject, description and the eye tracker
 * model name, then sends them through TobiiCustomerSupport as a new help-desk request, with the
 * log packages from the shared LogFileControlViewModel. CurrentPage goes from Form, to SendRequest
 * while the request is pending, to ShowResponse with the outcome text in Result. One
 * CancellationTokenSource is used by Send, CloseForm and OnDeactivate, so closing the form cancels
 * a pending request. On close, that source and the Host are disposed. After a successful send, a
 * one-shot timer closes the form.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Web;
using System.Windows.Input;
using System.Windows.Threading;
using Tobii.Tech.NETCommon.Logging;
using Tobii.EyeX.Troubleshoot.Commands;
using Tobii.EyeX.Troubleshoot.Localization;
using Tobii.EyeX.Troubleshoot.Statistics;
using Tobii.EyeX.Troubleshoot.Validation;
using Tobii.EyeX.Troubleshoot.ZendeskApi;
using Tobii.Interaction;

namespace Tobii.EyeX.Troubleshoot.ViewModels
{
    public class CustomerSupportViewModel : ValidatingScreen<CustomerSupportViewModel>
    {
        /// <summary>
        /// Seconds the response page stays up after a successful send before the timer closes the
        /// form.
        /// </summary>
        private const int Timeout = 3;
        private readonly IStatisticRecorder _statisticRecorder;
        /// <summary>
        /// Engine connection used here to observe the tracker model name; disposed in OnDeactivate
        /// when the screen closes.
        /// </summary>
        private readonly Host _host;

        private CustomerSupportPage _currentPage;

        private bool _ticketExisted;
        private bool _attachEyeData;

        private string _email;
        private string _subject;
        private string _description;
        private string _hwProduct;
        private string _result;

        public LogFileControlViewModel LogFileControl { get; }

        /// <summary>
        /// Its token goes to the ticket request in Send; CloseForm and OnDeactivate cancel it.
        /// </summary>
        private readonly System.Threading.CancellationTokenSource _cancelSource = new System.Threading.CancellationTokenSource();

        public CustomerSupportViewModel(object parameter, IStatisticRecorder statisticRecorder)
        {
            _host = new Host();
            // The parameter must be a LogFileControlViewModel: the setters called below
            // dereference LogFileControl, so any other object leaves it null and construction
            // throws.
            LogFileControl = parameter as LogFileControlViewModel;
            _statisticRecorder = statisticRecorder;
            // Watches the engine state for the tracker model name; each valid value becomes
            // HardwareProduct, which Send passes on as the hardware field of the request.
            var hardwareListener = new EngineStateObserver<string>(_host.Context, "eyeTracking.info.modelname");
            hardwareListener.WhenChanged(e =>
            {
                if (Dispatcher.CurrentDispatcher.CheckAccess())
                {
                    // ReSharper disable once AccessToDisposedClosure
                    Dispatcher.CurrentDispatcher.Invoke(()=>
                    {
                        if (e.IsValid)
                        {
                            HardwareProduct = e.Value;
                        }
                    });
                }
            });
            CloseCommand = new ActionCommand(CloseForm);
            // These go through the setters rather than the fields, so LogFileControl's ShowMode
            // and AlwaysShowEyeData start out matching: attachment view shown, eye data included.
            TicketExisted = false;
            AttachEyeData = true;
            CurrentPage = CustomerSupportPage.Form;
        }

        public string DescriptionTitle
        {
            get
            {
                return _ticketExisted ? LanguageResources.CustomerSupport_Body_AdditionalInfo : LanguageResources.CustomerSupport_Body_Description;
            }
        }

        public ICommand CloseCommand { get; private set; }

        /// <summary>
        /// Marking an existing ticket turns eye data off and shows the plain file list; a new
        /// ticket shows the attachment view. DescriptionTitle reads the same flag.
        /// </summary>
        public bool TicketExisted
        {
            get { return _ticketExisted; }
            set
            {
                _ticketExisted = value;
                if (_ticketExisted)
                {
                    AttachEyeData = false;
                    LogFileControl.ShowMode = ShowMode.FileList;
                }
                else
                {
                    LogFileControl.ShowMode = ShowMode.Attachments;
                }
                NotifyOfPropertyChange("TicketExisted");
            }
        }

        /// <summary>
        /// Mirrored into LogFileControl.AlwaysShowEyeData; Send decides on the second package from
        /// LogFileControl.ShowEyeData, not from this field.
        /// </summary>
        public bool AttachEyeData
        {
            get { return _attachEyeData; }
            set
            {
                _attachEyeData = value;
                LogFileControl.AlwaysShowEyeData = _attachEyeData;
                NotifyOfPropertyChange("AttachEyeData");
            }
        }

        [Required]
        [EmailValidator]
        public string Email
        {
            get { return _email; }
            set
            {
                // Trimmed so spaces around a pasted address are neither validated nor sent; the
                // requester name is later cut from the part before '@'.
                _email = value.Trim();
                NotifyOfPropertyChange("Email");
            }
        }

        [Required]
        public string Subject
        {
            get { return _subject; }
            set
            {
                _subject = value;
                NotifyOfPropertyChange("Subject");
            }
        }

        [Required]
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                NotifyOfPropertyChange("Description");
            }
        }

        public string HardwareProduct
        {
            get { return _hwProduct; }
            set
            {
                _hwProduct = value;
                NotifyOfPropertyChange("HardwareProduct");
            }
        }

        public CustomerSupportPage CurrentPage
        {
            get { return _currentPage; }
            set
            {
                _currentPage = value;
                NotifyOfPropertyChange("CurrentPage");
            }
        }

        public string Result
        {
            get { return _result; }
            set
            {
                _result = value;
                NotifyOfPropertyChange("Result");
            }
        }

        public override void CanClose(Action<bool> callback)
        {
            // Refuses to close only while the request is pending on the SendRequest page.
            callback(!(_currentPage == CustomerSupportPage.SendRequest));
        }

        protected override void OnDeactivate(bool close)
        {
            if (close)
            {
                // Cancel comes before Dispose, since a disposed source can no longer be cancelled.
                _cancelSource.Cancel();
                _cancelSource.Dispose();
                _host.Dispose();
            }
        }

        public async System.Threading.Tasks.Task Send()
        {
            // With validation errors nothing is sent; raising change notifications for the three
            // required fields makes the view show their errors.
            if (HasErrorsByGroup())
            {
                NotifyOfPropertyChange(() => Description);
                NotifyOfPropertyChange(() => Subject);
                NotifyOfPropertyChange(() => Email);
                return;
            }
            bool result = true;
            string message = LanguageResources.CustomerSupport_Body_RequestWaitingForResponse;
            _statisticRecorder.Record("troubleshoot.contactsupport.send");
            // The waiting text and the SendRequest page are set before the await, so CanClose
            // refuses to close for the whole request.
            Dispatcher.CurrentDispatcher.Invoke(() =>
            {
                Result = message;
                CurrentPage = CustomerSupportPage.SendRequest;
            });
            try
            {
                var customerSupport = new TobiiCustomerSupport();
                // The first log package is always attached and the second only when ShowEyeData is
                // true, so PkgFileInfo must hold one or two entries to match.
                var ticketId = await customerSupport.CreateNewTicket(_cancelSource.Token, _email, _subject, _description,
                    LogFileControl.ShowEyeData
                            ? new[] { LogFileControl.PkgFileInfo[0].FullName, LogFileControl.PkgFileInfo[1].FullName}
                            : new[] { LogFileControl.PkgFileInfo[0].FullName}, _hwProduct);
                result = ticketId.HasValue;
            }
            catch (HttpException exception)
            {
                // Service errors append the exception text to the failure message shown to the
                // user.
                this.LogError(exception.Message);
                message = LanguageResources.CustomerSupport_Body_RequestFailed + exception.Message;
                result = false;
            }
            catch (System.Threading.Tasks.TaskCanceledException exception)
            {
                this.LogInfo(exception.Message);
                message = LanguageResources.CustomerSupport_Body_RequestCancelled;
                // Cancellation counts as failure, so the cancelled text is shown and the close
                // timer does not start.
                result = false;
            }
            catch (Exception exception)
            {
                this.LogError(exception.Message);
                message = LanguageResources.CustomerSupport_Body_RequestInternalError;
                result = false;
            }
            // Only a returned ticket id brings the success text and starts the close timer; on
            // every other path the form stays open with the current message.
            if (result)
            {
                message = LanguageResources.CustomerSupport_Body_RequestSuccess;
                StartCloseTimer();
            }
            // The page switches right after the timer starts, so the response is visible for the
            // three-second interval before CloseForm runs.
            Dispatcher.CurrentDispatcher.Invoke(() =>
            {
                Result = message;
                CurrentPage = CustomerSupportPage.ShowResponse;
            });
        }

        public void CloseForm()
        {
            // Any still-pending request is cancelled before the close is requested.
            if (!_cancelSource.IsCancellationRequested)
            {
                _cancelSource.Cancel();
            }
            TryClose();
        }

        private void StartCloseTimer()
        {
            // A DispatcherTimer built this way ticks on the current thread's dispatcher, so the
            // close it triggers runs on that thread.
            var closeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(Timeout) };
            closeTimer.Tick += TimerTick;
            closeTimer.Start();
        }

        private void TimerTick(object sender, EventArgs e)
        {
            var closeTimer = (DispatcherTimer)sender;
            // Stopping and unhooking makes the timer fire once.
            closeTimer.Stop();
            // ReSharper disable once DelegateSubtraction
            closeTimer.Tick -= TimerTick;

            CloseForm();
        }
    }
}
