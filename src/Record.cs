/*
 * Turns one native history record into values ready for display. TextData holds one line split
 * into left neighbor, target and right neighbor, plus an icon kind. Record reads everything in its
 * constructor: comment, kind, the text before conversion, every candidate, the icon and
 * description of the application path, and a local date string. Candidates share the record's
 * neighbors, so only the target differs between lines. The handle is kept and released in the
 * finalizer.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace AtokPh
{
    /// <summary>
    /// A struct, so every assignment or property read makes a copy.
    /// </summary>
    public struct TextData
    {
        public enum kIcon
        {
            None = 0,
            Before,
            After,
        }
        public kIcon IconType { get; set; }
        public string PrevNeighbor { get; set; }
        public string Target { get; set; }
        public string NextNeighbor { get; set; }
        public override string ToString()
        {
            // Null parts are treated as empty by string concatenation.
            return PrevNeighbor + Target + NextNeighbor;
        }
    }

    class Record
    {        
        /// <summary>
        /// Filled once in the constructor; the first entry gets the After icon.
        /// </summary>
        private ObservableCollection<TextData> mAfterStringInfoCollection = new ObservableCollection<TextData>();

        private IntPtr mHandle;
        private string mTitle;
        private TextData mBeforeStringInfo;
        private string mAppPath;
        private BitmapSource mAppImage;
        private string mAppName;
        private string mDateString;
        private int mKind;

        public Record(IntPtr aHandle)
        {
            mHandle = aHandle;
            mTitle = AtokPhDll.PH_GetRecordComment(mHandle);
            mKind = AtokPhDll.PH_GetRecordHistoryKind(mHandle);

            var Prev = AtokPhDll.PH_GetRecordNeighbor(mHandle, -1);
            var Next = AtokPhDll.PH_GetRecordNeighbor(mHandle, 1);

            // 変換前
            mBeforeStringInfo.IconType = TextData.kIcon.Before;
            // mBeforeStringInfo is a struct field, not a property, so its members can be set in
            // place.
            mBeforeStringInfo.PrevNeighbor = Prev;
            mBeforeStringInfo.Target = AtokPhDll.PH_GetRecordTarget(mHandle);
            mBeforeStringInfo.NextNeighbor = Next;

            // 変換候補群
            IntPtr col = AtokPhDll.PH_GetRecordCollections(mHandle);
            if (col != IntPtr.Zero)
            {
                var size = AtokPhDll.PH_GetRecordCollectionsSize(col);
                for (var i = 0; i < size; ++i)
                {
                    TextData si = new TextData();
                    // Only the first candidate gets the After icon; StringInfoLine shows no image
                    // for None.
                    if(0 == i)
                    {
                        si.IconType = TextData.kIcon.After;
                    }
                    else
                    {
                        si.IconType = TextData.kIcon.None;
                    }

                    si.PrevNeighbor = Prev;
                    si.Target = AtokPhDll.PH_GetRecordCollection(col, i);
                    si.NextNeighbor = Next;

                    mAfterStringInfoCollection.Add(si);
                }

                // Released after every candidate string has been copied into managed strings.
                AtokPhDll.PH_ReleaseRecordCollections(col);
            }

            // アプリケーションパス
            mAppPath = AtokPhDll.PH_GetRecordApplicationInfo(mHandle);
            // File.Exists is false for a null or empty path, so AppImage and AppName stay null.
            if (File.Exists(mAppPath))
            {
                try
                {
                    // Only IOException is caught; any other exception from the icon or version
                    // read leaves the constructor.
                    using(var icon = System.Drawing.Icon.ExtractAssociatedIcon(mAppPath))
                    {
                        // Int32Rect.Empty takes the whole icon.
                        mAppImage = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                        var fileVer = FileVersionInfo.GetVersionInfo(mAppPath);
                        // FileDescription can be null when the file has no version resource.
                        mAppName = fileVer.FileDescription;
                    }
                }
                catch (IOException)
                {
                }
            }

            // 日時
            long unixtime = AtokPhDll.PH_GetRecordTime(mHandle);
            // Kind Unspecified: ToLocalTime treats the value as UTC. For example,
            // unixtime 0 shows as 1970/01/01 00:00 shifted by the local offset.
            DateTime basetime = new DateTime(1970, 1, 1);
            // The format gives a 24-hour time to the minute.
            mDateString = basetime.AddSeconds(unixtime).ToLocalTime().ToString("yyyy/MM/dd HH:mm");
        }

        ~Record()
        {
            if (mHandle != IntPtr.Zero)
            {
                // Zeroing the handle stops it from being released twice.
                AtokPhDll.PH_ReleaseRecord(mHandle);
                mHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// The empty setter discards any value assigned.
        /// </summary>
        public string Title { get { return mTitle; } set { } }
        /// <summary>
        /// Asks the library on every read rather than caching the text.
        /// </summary>
        public string Explanation { get { return AtokPhDll.PH_GetExplanation(mKind); } }

        public TextData BeforeStringInfo { get { return mBeforeStringInfo; } }
        public ObservableCollection<TextData> AfterStringInfoCollection { get { return mAfterStringInfoCollection; } }

        public string AppPath { get { return mAppPath; } }
        public BitmapSource AppImage { get { return mAppImage; } }
        public string AppName { get { return mAppName; } }
        public string DateString { get { return mDateString; } }
    }
}
