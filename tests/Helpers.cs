/*
 * Shared test scaffolding: a temporary pyftpdlib server, new temporary working folders, reflection
 * access to non-public members, a timer that deals with modal windows, and wrappers that either
 * open the main window or run the whole program. Modals and RunProgram poll Application.OpenForms
 * from WinForms timers, which tick only while the test thread pumps messages, for example inside a
 * modal loop or Application.Run. Work.Folder changes the process's current directory, and the
 * tests then start the program in that folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace FTPMakerClient.Tests
{
    /// <summary>
    /// pyftpdlib on a free loopback port, serving a new root that holds an "upload" folder.
    /// </summary>
    public sealed class FtpServer : IDisposable
    {
        /// <summary>
        /// The field initialisers run before the constructor body, so Port and Root are ready for
        /// the server's command line.
        /// </summary>
        public readonly int Port = FreePort();
        public readonly string Root = Work.NewFolder();
        readonly Process process;

        public FtpServer()
        {
            Directory.CreateDirectory(Path.Combine(Root, "upload"));
            // -i and -p set the listening address and port, -w allows writes, -d sets the root
            // folder, and -u with -P define the one account.
            process = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-m pyftpdlib -i 127.0.0.1 -p " + Port + " -w -d " + Root + " -u user -P secret")
                { UseShellExecute = false, RedirectStandardError = true });
            // Standard error is read asynchronously and thrown away, so the server's log output
            // cannot fill the pipe and block the server.
            process.ErrorDataReceived += delegate { };
            process.BeginErrorReadLine();
            // This polls until the server accepts a TCP connection; after 100 failed tries, about
            // 10 seconds, the filter stops matching and the SocketException reaches the caller.
            for (int tries = 0; ; tries++)
            {
                try
                {
                    new TcpClient("127.0.0.1", Port).Close();
                    return;
                }
                catch (SocketException) when (tries < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// The local path where a file uploaded into the server's "upload" folder appears.
        /// </summary>
        public string Uploaded(string name)
        {
            return Path.Combine(Root, "upload", name);
        }

        public static int FreePort()
        {
            // Binding to port 0 lets the operating system choose a free loopback port, which is
            // read back and then released.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            process.Kill();
        }
    }

    /// <summary>
    /// Working folders, settings files and private members, as the program uses them.
    /// </summary>
    static class Work
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ftpmaker-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A new working folder, made current, holding the given files.
        /// </summary>
        public static string Folder(params string[] namesAndTexts)
        {
            // Arguments come as name and text pairs, for example ("a.ini", "x", "b.xml", "y")
            // writes two files; an odd count throws IndexOutOfRangeException on the last name.
            string folder = NewFolder();
            for (int i = 0; i < namesAndTexts.Length; i += 2)
            {
                System.IO.File.WriteAllText(Path.Combine(folder, namesAndTexts[i]), namesAndTexts[i + 1]);
            }
            // Relative paths such as "fcv.dat" now resolve inside this folder.
            Environment.CurrentDirectory = folder;
            return folder;
        }

        public static string File(string folder, string name, int size)
        {
            string path = Path.Combine(folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            byte[] data = new byte[size];
            // Seeding with the size makes the contents repeatable, so two files of the same size
            // get the same bytes.
            new Random(size).NextBytes(data);
            System.IO.File.WriteAllBytes(path, data);
            return path;
        }

        public static object Call(object target, string method, params object[] args)
        {
            try
            {
                return Member(target, method, BindingFlags.InvokeMethod, args);
            }
            catch (TargetInvocationException ex)
            {
                // The invoked method's own exception is rethrown, so tests see it instead of the
                // reflection wrapper, though its stack trace starts here.
                throw ex.InnerException;
            }
        }

        public static T Get<T>(object target, string field)
        {
            return (T)Member(target, field, BindingFlags.GetField, null);
        }

        static object Member(object target, string name, BindingFlags kind, object[] args)
        {
            // A Type as target reaches that type's static members; any other object is searched by
            // its runtime type, including non-public and static members.
            Type type = target as Type ?? target.GetType();
            return type.InvokeMember(name, kind | BindingFlags.Instance | BindingFlags.Static
                | BindingFlags.NonPublic | BindingFlags.Public, null, target is Type ? null : target, args);
        }
    }

    /// <summary>
    /// On the test's thread, hands each modal window (message box, About, log, file dialog) to
    /// Handle, which closes it unless told otherwise, and records the message boxes' texts.
    /// </summary>
    sealed class Modals : IDisposable
    {
        public readonly List<string> Messages = new List<string>();
        public Func<Form, bool> Handle = form => false;
        readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };

        public Modals()
        {
            timer.Tick += delegate
            {
                // Only forms shown with ShowDialog count as modal; ToArray copies the list because
                // closing a form changes OpenForms during the loop.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToArray())
                {
                    // A form with a private msgbox_text field is taken as a message box, and its
                    // caption and text are recorded as "caption: text".
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (text != null)
                    {
                        Messages.Add(form.Text + ": " + text.GetValue(form));
                    }
                    // When Handle returns false, as the default does, the form closes on this
                    // tick; true leaves it open, and it is offered again 50 ms later.
                    if (!Handle(form))
                    {
                        form.Close();
                    }
                }
            };
            timer.Start();
        }

        public void Dispose()
        {
            // Disposing the timer stops it, so later modal windows are left alone.
            timer.Dispose();
        }
    }

    /// <summary>
    /// The main window opened on the current working folder, with its status-bar messages.
    /// </summary>
    sealed class Ui : IDisposable
    {
        public readonly Modals Modals = new Modals();
        public readonly UploaderForm Form;
        public readonly List<string> Statuses = new List<string>();
        public Action<string> OnStatus = status => { };

        public Ui()
        {
            Form = new UploaderForm("fcv.dat");
            // Show makes the form visible without starting a message loop; the tests drive its
            // handlers directly through Work.Call.
            Form.Show();
            ToolStripStatusLabel statusBar = Work.Get<ToolStripStatusLabel>(Form, "statusBar");
            // Every change of status text is recorded and also passed to OnStatus, so a test can
            // react while an operation runs.
            statusBar.TextChanged += delegate
            {
                Statuses.Add(statusBar.Text);
                OnStatus(statusBar.Text);
            };
        }

        public void Drop(params string[] paths)
        {
            // The paths travel as a FileDrop DataObject, and the drop handler is called directly
            // instead of through a real drag.
            DataObject data = new DataObject(DataFormats.FileDrop, paths);
            Work.Call(Form, "pnlDrag_DragDrop", Form,
                new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
        }

        /// <summary>
        /// Starts the program itself on the current working folder and hands its main window to
        /// whileOpen once it shows; returns when the program ends.
        /// </summary>
        public static void RunProgram(string argument, Action<UploaderForm> whileOpen)
        {
            Exception failure = null;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += delegate
            {
                // Ticks pass until an UploaderForm is visible, so whileOpen only ever sees a
                // window that has been shown.
                UploaderForm form = Application.OpenForms.OfType<UploaderForm>().FirstOrDefault(f => f.Visible);
                if (form == null)
                {
                    return;
                }
                timer.Stop();
                // A failure in whileOpen is kept and rethrown after the entry point returns,
                // instead of escaping from the tick into the running program.
                try
                {
                    whileOpen(form);
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
                // The form is closed even when whileOpen failed.
                form.Close();
            };
            timer.Start();
            // The program's entry point is called with a single command-line argument and blocks
            // until it returns, while the timer above ticks inside it.
            typeof(UploaderForm).Assembly.EntryPoint.Invoke(null, new object[] { new[] { argument } });
            timer.Dispose();
            // A window whose program ended without closing it, as Application.Exit leaves it here.
            foreach (Form left in Application.OpenForms.OfType<UploaderForm>().ToArray())
            {
                left.Dispose();
            }
            if (failure != null)
            {
                throw failure;
            }
        }

        public void Dispose()
        {
            Form.Close();
            Modals.Dispose();
        }
    }
}
