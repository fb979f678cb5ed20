/*
 * Holds the native engine handle for its whole life and turns its history into two lists. Update
 * releases the previous history, fetches a new one and sorts each record by its confirmation flag
 * into new or old records. Both lists are stored in reverse native order, and then one
 * PropertyChanged event with an empty name tells bindings to re-read every property. The finalizer
 * releases the history before destroying the engine.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace AtokPh
{
    class MainModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Both lists are replaced rather than changed on each Update, so a binding sees new rows
        /// only through the PropertyChanged event.
        /// </summary>
        private ObservableCollection<Record> mNewRecords = new ObservableCollection<Record>();
        private ObservableCollection<Record> mOldRecords = new ObservableCollection<Record>();

        private IntPtr mEngine;
        /// <summary>
        /// Kept until the next Update or finalization; IntPtr.Zero means no history is held.
        /// </summary>
        private IntPtr mHistoryData;

        /// <summary>
        /// Caps only the count text; the lists themselves are not trimmed.
        /// </summary>
        private const int MAX_RECORD_COUNT_ON_TAB = 50;

        public MainModel()
        {
            mEngine = AtokPhDll.PH_CreateEngine();
        }

        ~MainModel()
        {
            // The history goes first because it was obtained from the engine.
            Clear();

            if (mEngine != IntPtr.Zero)
            {
                AtokPhDll.PH_DestroyEngine(mEngine);
            }
        }

        private void Clear()
        {
            // データ解放
            if (mHistoryData != IntPtr.Zero)
            {
                AtokPhDll.PH_ReleaseHistoryData(mHistoryData);
                mHistoryData = IntPtr.Zero;
            }
        }

        public bool Update()
        {
            if (mEngine == IntPtr.Zero)
            {
                return false;
            }

            // Releasing first keeps only one history handle alive at a time.
            Clear();

            // 履歴更新
            mHistoryData = AtokPhDll.PH_UpdateAndGetHistoryData(mEngine);

            // 更新
            ObservableCollection<Record> newRecords = new ObservableCollection<Record>();
            ObservableCollection<Record> oldRecords = new ObservableCollection<Record>();
            // A zero history still produces empty lists, the event and a true result.
            if (mHistoryData != IntPtr.Zero)
            {
                var size = AtokPhDll.PH_GetRecordSize(mHistoryData);
                for (var i = 0; i < size; ++i)
                {
                    var recordHandle = AtokPhDll.PH_GetRecord(mHistoryData, i);
                    if(recordHandle == IntPtr.Zero)
                    {
                        continue;
                    }

                    var record = new Record(recordHandle);
                    if (AtokPhDll.PH_GetRecordConfirmationFlag(recordHandle))
                    {
                        newRecords.Add(record);
                    }
                    else
                    {
                        oldRecords.Add(record);
                    }
                }
            }

            // 通知
            mNewRecords = new ObservableCollection<Record>(newRecords.Reverse());
            // Reverse copies the native order back to front.
            mOldRecords = new ObservableCollection<Record>(oldRecords.Reverse());
            // An empty property name means all properties changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));

            return true;
        }

        public void ClearConfirmationFlag()
        {
            if (mEngine == IntPtr.Zero)
            {
                return;
            }

            AtokPhDll.PH_ClearConfirmationFlag(mEngine);
        }

        public string NewRecordCountString
        {
            get
            {
                // For example, 51 new records show as "50+", while 50 shows as "50".
                if (MAX_RECORD_COUNT_ON_TAB < mNewRecords.Count())
                {
                    return MAX_RECORD_COUNT_ON_TAB.ToString() + "+";
                }
                return mNewRecords.Count().ToString();
            }
        }

        public ObservableCollection<Record> NewRecords { get { return mNewRecords; } }
        public ObservableCollection<Record> OldRecords { get { return mOldRecords; } }

        /// <summary>
        /// Inverted view of the engine's enabled flag: setting true stores false.
        /// </summary>
        public bool DisabledSetting
        {
            get
            {
                return !AtokPhDll.PH_GetEnabledSetting(mEngine);
            }
            set
            {
                AtokPhDll.PH_SetEnabledSetting(mEngine, !value);
            }
        }

        /// <summary>
        /// Reads and writes the library-wide notification flag; no engine handle is involved.
        /// </summary>
        public bool EnabledNotification
        {
            get
            {
                return AtokPhDll.PH_NotificationIsEnabled();
            }
            set
            {
                AtokPhDll.PH_SetNotiycationEnabled(value);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
