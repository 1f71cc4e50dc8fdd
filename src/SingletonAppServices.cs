/*
 * Keeps one running instance per user and entry assembly. The first process takes a named mutex,
 * opens an IPC remoting channel and publishes ActivationMonitor. A later process that fails to get
 * the mutex calls ActivationMonitor through that channel, so the first process brings MainForm
 * forward and receives the later process's arguments. The later process then gets false back and
 * does not start its own message loop. The mutex and the channel are released on application exit.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;

namespace ObraRo
{
    public static class SingletonAppServices
    {
        public delegate void ReceiveCommandLineArgsDeleg(string[] commandLineArgs);

        /// <summary>
        /// Raised in the first instance on the remoting call's thread, outside the form's Invoke,
        /// so handlers that touch controls must marshal to the UI thread themselves.
        /// </summary>
        public static event ReceiveCommandLineArgsDeleg ReceiveCommandLineArgsEvent;

        private const string Uri = "BelviVikSingletonAppServices";
        private static Mutex mutex;
        private static IChannel ipcChannel;
        private static Form mainForm;

        public static Form MainForm { get { return mainForm; } set { mainForm = value; } }

        // Usage: the main form springs to life if not already running, if already running, first instance main form is activated and new instance terminates.

        public static void Run()
        {
            if (RegisterInstance(true))
            {
                // No form is passed here, so MainForm must be assigned elsewhere for activation to
                // show a window.
                Application.Run();
            }
        }

        public static void Run(ApplicationContext context)
        {
            if (RegisterInstance(true))
            {
                MainForm = context.MainForm;
                Application.Run(context);
            }
        }

        public static void Run(Form mainForm)
        {
            if (RegisterInstance(true))
            {
                MainForm = mainForm;
                Application.Run(mainForm);
            }
        }

        public static bool RegisterInstance(bool registerForActivation)
        {
            // Passing null means a second instance activates the first one without forwarding any
            // arguments.
            return RegisterInstance(registerForActivation, null);
        }

        public static bool RegisterInstance(bool registerForActivation, string[] commandLineArgs)
        {
            try
            {
                if (IsOnlyInstance())
                {
                    Application.ApplicationExit += new EventHandler(OnExit);
                    if (registerForActivation)
                    {
                        RegisterActivationMonitor();
                    }
                    return true;
                }
                else
                {
                    if (registerForActivation)
                    {
                        ActivateFirstInstance(commandLineArgs);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from any step ends up here and yields false, including a channel
                // registration that fails after this process already holds the mutex.
                KSLLogging.Log(ex);
            }
            return false;
        }

        private static bool IsOnlyInstance()
        {
            try
            {
                Assembly thisAssembly = Assembly.GetEntryAssembly();
                mutex = new Mutex(false, Environment.UserName + thisAssembly.FullName);
                // A zero timeout tests the mutex without waiting: true means this process now owns
                // it, and false means another process took it first.
                return mutex.WaitOne(TimeSpan.Zero, false);
            }
            catch (Exception ex)
            {
                KSLLogging.Log(ex);
                // If the mutex cannot be created or checked, the process carries on as the only
                // instance.
                return true;
            }
        }

        private static void RegisterActivationMonitor()
        {
            Assembly thisAssembly = Assembly.GetEntryAssembly();
            // The port name matches the mutex name, so a second instance can derive it from the
            // same user and assembly.
            string channelName = Environment.UserName + thisAssembly.FullName;
            IDictionary properties = new Hashtable();
            properties["portName"] = channelName;
            // Only the current Windows identity may connect, and exclusiveAddressUse stops another
            // process from claiming the same port.
            properties["authorizedGroup"] = WindowsIdentity.GetCurrent().Name;
            properties["exclusiveAddressUse"] = true;
            BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
            serverProvider.TypeFilterLevel = TypeFilterLevel.Low;
            ipcChannel = new IpcChannel(properties, new BinaryClientFormatterSinkProvider(), serverProvider);
            ChannelServices.RegisterChannel(ipcChannel, true);
            Type monitorType = typeof(ActivationMonitor);
            // SingleCall creates a fresh ActivationMonitor in this process for each remote call,
            // and it works through the static MainForm and event rather than instance state.
            RemotingConfiguration.RegisterWellKnownServiceType(monitorType, Uri, WellKnownObjectMode.SingleCall);
        }

        private static void ActivateFirstInstance(string[] commandLineArgs)
        {
            try
            {
                Assembly thisAssembly = Assembly.GetEntryAssembly();
                string channelName = Environment.UserName + thisAssembly.FullName;
                string channelUri = "ipc://" + channelName + "/" + Uri;
                ChannelServices.RegisterChannel(new IpcClientChannel(), true);
                Type monitorType = typeof(ActivationMonitor);
                // After this registration, the new ActivationMonitor below is a proxy to the first
                // instance's object, so ActivateApplication and its arguments run in that process.
                RemotingConfiguration.RegisterWellKnownClientType(monitorType, channelUri);
                ActivationMonitor monitor = new ActivationMonitor();
                monitor.ActivateApplication(commandLineArgs);
            }
            catch (Exception ex)
            {
                KSLLogging.Log(ex);
            }
        }

        private static void OnExit(object sender, EventArgs args)
        {
            try
            {
                if (ipcChannel != null)
                {
                    ChannelServices.UnregisterChannel(ipcChannel);
                }
                mutex.Close();
            }
            catch (Exception ex)
            {
                KSLLogging.Log(ex);
                mutex = null;
            }
        }

        private class ActivationMonitor : MarshalByRefObject
        {
            private delegate void BasicDeleg();

            public void ActivateApplication(string[] commandLineArgs)
            {
                if (MainForm != null && !MainForm.IsDisposed)
                {
                    BasicDeleg activate = delegate()
                    {
                        MainForm.ShowInTaskbar = true;
                        if (MainForm.WindowState == FormWindowState.Minimized) { MainForm.WindowState = FormWindowState.Normal; }
                        MainForm.Show();
                        MainForm.Activate();
                    };
                    // Invoke runs the window changes on the form's UI thread and waits for them to
                    // finish, because the remoting call arrives on another thread.
                    MainForm.Invoke(activate);
                }
                if (commandLineArgs != null && commandLineArgs.Length > 0 && ReceiveCommandLineArgsEvent != null)
                {
                    ReceiveCommandLineArgsEvent(commandLineArgs);
                }
            }
        }
    }
}
