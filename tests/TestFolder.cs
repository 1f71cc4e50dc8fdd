using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// The tests share the per-user folders, the temporary folder and the static settings of the
// library, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObraRo.Tests
{
    static class TestFolder
    {
        public static string Create()
        {
            string folder = Path.Combine(Path.GetTempPath(), "obraro-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Runs action on this thread and closes every form that opens meanwhile, such as a
        /// message box; returns how many were closed.
        /// </summary>
        public static int CloseFormsWhile(Action action)
        {
            int closed = 0;
            using (Timer timer = new Timer { Interval = 200 })
            {
                timer.Tick += delegate
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        form.Close();
                        closed++;
                    }
                };
                timer.Start();
                action();
            }
            return closed;
        }
    }
}
