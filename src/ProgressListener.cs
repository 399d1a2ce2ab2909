/*
 * Progress values with change notification: each setter stores a new value and raises
 * PropertyChanged with its name, and setting the current position also recomputes the percentage
 * text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace NiconicoIDExtractor
{
    class ProgressListener : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public int ProgressMin
        {
            get { return progressMin; }
            set { SetProperty(ref progressMin, value); }
        }
        public int ProgressMax
        {
            get { return progressMax; }
            set { SetProperty(ref progressMax, value); }
        }

        public string ProgressStatus
        {
            get { return progressStatus; }
            set { SetProperty(ref progressStatus, value); }
        }
        public string ProgressPercent
        {
            get { return progressPercent; }
            set { SetProperty(ref progressPercent, value); }
        }
        public int ProgressCurrent
        {
            get { return progressCurrent; }
            set
            {
                SetProperty(ref progressCurrent, value);
                // The share of the range from the minimum, so the maximum shows "100%".
                var range = ProgressMax - ProgressMin;
                // Example: Min 0, Max 300, value 100 gives 33.33, truncated to "33%"; only Current
                // triggers this, so Min and Max are set before it.
                ProgressPercent = string.Format("{0}%", (int)(1.0 * (value - ProgressMin) / range * 100));
            }
        }

        private int progressMin = 0;
        private int progressMax = 100;
        private int progressCurrent = 0;
        private string progressStatus = "";
        private string progressPercent = "0%";

        /// <summary>
        /// Returns false and raises nothing when the value is unchanged; otherwise it stores,
        /// notifies and pauses the calling thread for about a millisecond.
        /// </summary>
        private bool SetProperty<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            System.Threading.Thread.Sleep(1);
            return true;
        }

        /// <summary>
        /// Handlers run on whichever thread set the property.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
