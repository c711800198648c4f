/*
 * Gives one shared TestsViewModel through Instance, created lazily with double-checked locking
 * over a volatile field.
 */
using GalaSoft.MvvmLight;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Timers;
using System.Windows;
using Server.Events;

namespace RoboTests
{
    public class TestsViewModel : ViewModelBase
    {
        private static volatile TestsViewModel instance;
        private static object lockObj = new object();

        public static TestsViewModel Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (lockObj)
                    {
                        if (instance == null)
                        {
                            instance = new TestsViewModel();
                        }
                    }
                }

                return instance;
            }
        }

        public TestsViewModel()
        {
        }

        /// <summary>
        /// Has the sender and BaseEventArgs shape of a Publisher handler, but the constructor does
        /// not subscribe it and its body takes no action.
        /// </summary>
        private void Process_event_core(object sender, BaseEventArgs event_to_process)
        {
        }
    }
}
