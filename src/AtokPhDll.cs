/*
 * Declares P/Invoke entry points into a native library. Its API passes opaque handles: an engine
 * handle gives a history handle, the history gives record handles by index, and a record gives a
 * candidate collection handle. MainModel and Record use them in that order and release each handle
 * with its matching Release call. String results are marshalled from UTF-16 pointers. Bool results
 * are read as one byte.
 */
using System;
using System.Runtime.InteropServices;

namespace AtokPh
{
    internal class AtokPhDll
    {
        /// <summary>
        /// Resolved by the normal Windows DLL search when the first call is made.
        /// </summary>
        private const string ATOKPH_DLL = "ATOK35PH.DLL";

        #region 初期化/解放

        /// <summary>
        /// MainModel treats IntPtr.Zero as failure and then skips every call that needs the engine.
        /// </summary>
        [DllImport(ATOKPH_DLL)]
        public static extern IntPtr PH_CreateEngine();

        [DllImport(ATOKPH_DLL)]
        public static extern void PH_DestroyEngine(IntPtr aHandle);

        #endregion

        #region 検知結果

        /// <summary>
        /// I1 reads a one-byte bool rather than the default four-byte Win32 BOOL.
        /// </summary>
        [DllImport(ATOKPH_DLL)]
        [return : MarshalAs(UnmanagedType.I1)]
        public static extern bool PH_GetEnabledSetting(IntPtr aHandle);

        /// <summary>
        /// MainModel's DisabledSetting passes the negated value here.
        /// </summary>
        [DllImport(ATOKPH_DLL)]
        public static extern void PH_SetEnabledSetting(IntPtr aHandle, bool aEnabledSetting);

        /// <summary>
        /// Takes the engine handle and returns a history handle. MainModel releases the previous
        /// history with PH_ReleaseHistoryData before each call.
        /// </summary>
        [DllImport(ATOKPH_DLL)]
        public static extern IntPtr PH_UpdateAndGetHistoryData(IntPtr aHandle);

        /// <summary>
        /// Works on the engine, not on a history; MainModel.ClearConfirmationFlag calls it.
        /// </summary>
        [DllImport(ATOKPH_DLL)]
        public static extern void PH_ClearConfirmationFlag(IntPtr aHandle);

        [DllImport(ATOKPH_DLL)]
        public static extern IntPtr PH_ReleaseHistoryData(IntPtr aHandle);

        [DllImport(ATOKPH_DLL)]
        public static extern int PH_GetRecordSize(IntPtr aHandle);

        /// <summary>
        /// The index runs from 0 to PH_GetRecordSize minus one; MainModel skips a zero result.
        /// </summary>
        [DllImport(ATOKPH_DLL)]
        public static extern IntPtr PH_GetRecord(IntPtr aHandle, int aIndex);

        [DllImport(ATOKPH_DLL)]
        public static extern void PH_ReleaseRecord(IntPtr aHandle);

        [DllImport(ATOKPH_DLL)]
        [return: MarshalAs(UnmanagedType.LPWStr)]
        public static extern string PH_GetRecordComment(IntPtr aHandle);

        /// <summary>
        /// The int result is what PH_GetExplanation takes.
        /// </summary>
        [DllImport(ATOKPH_DLL)]
        public static extern int PH_GetRecordHistoryKind(IntPtr aHandle);

        [DllImport(ATOKPH_DLL)]
        [return: MarshalAs(UnmanagedType.LPWStr)]
        public static extern string PH_GetRecordTarget(IntPtr aHandle);

        /// <summary>
        /// Record passes -1 and 1 to get the text on each side of the target.
        /// </summary>
        [DllImport(ATOKPH_DLL)]
        [return: MarshalAs(UnmanagedType.LPWStr)]
        public static extern string PH_GetRecordNeighbor(IntPtr aHandle, int aPosition);

        /// <summary>
        /// The returned handle serves PH_GetRecordCollectionsSize and PH_GetRecordCollection, and
        /// Record releases it with PH_ReleaseRecordCollections.
        /// </summary>
        [DllImport(ATOKPH_DLL)]
        public static extern IntPtr PH_GetRecordCollections(IntPtr aHandle);

        [DllImport(ATOKPH_DLL)]
        public static extern void PH_ReleaseRecordCollections(IntPtr aHandle);

        [DllImport(ATOKPH_DLL)]
        public static extern int PH_GetRecordCollectionsSize(IntPtr aHandle);

        [DllImport(ATOKPH_DLL)]
        [return: MarshalAs(UnmanagedType.LPWStr)]
        public static extern string PH_GetRecordCollection(IntPtr aHandle, int aIndex);

        [DllImport(ATOKPH_DLL)]
        [return: MarshalAs(UnmanagedType.LPWStr)]
        public static extern string PH_GetRecordApplicationInfo(IntPtr aHandle);

        /// <summary>
        /// MainModel puts records that return true in NewRecords and the rest in OldRecords.
        /// </summary>
        [DllImport(ATOKPH_DLL)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool PH_GetRecordConfirmationFlag(IntPtr aHandle);

        /// <summary>
        /// Record reads the value as seconds since 1970-01-01.
        /// </summary>
        [DllImport(ATOKPH_DLL)]
        public static extern Int64 PH_GetRecordTime(IntPtr aHandle);

        /// <summary>
        /// Takes a history kind, not a handle, so the text depends only on the kind.
        /// </summary>
        [DllImport(ATOKPH_DLL)]
        [return: MarshalAs(UnmanagedType.LPWStr)]
        public static extern string PH_GetExplanation(int aHistoryKind);

        #endregion

        #region 通知設定
        /// <summary>
        /// Takes no handle, so it does not depend on the engine, unlike the enabled setting.
        /// </summary>
        [DllImport(ATOKPH_DLL)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool PH_NotificationIsEnabled();

        [DllImport(ATOKPH_DLL)]
        public static extern void PH_SetNotiycationEnabled(bool aEnabled);
        #endregion

        #region データ取得
        /// <summary>
        /// The caller passes its current values in, and App reads back whatever is left in the
        /// refs.
        /// </summary>
        [DllImport(ATOKPH_DLL)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool PH_GetProofWindowPosition(ref int aX, ref int aY);

        [DllImport(ATOKPH_DLL)]
        public static extern void PH_SetProofWindowPosition(int aX, int aY);

        [DllImport(ATOKPH_DLL)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool PH_GetProofWindowSize(ref int aWidth, ref int aHeight);

        [DllImport(ATOKPH_DLL)]
        public static extern void PH_SetProofWindowSize(int aWidth, int aHeight);

        [DllImport(ATOKPH_DLL)]
        public static extern uint PH_GetProofWindowUpdateMessage();

        [DllImport(ATOKPH_DLL)]
        public static extern void PH_SetProofWindowHandle(IntPtr aWnd);

        [DllImport(ATOKPH_DLL)]
        public static extern void PH_RemoveProofWindowHandle();
        #endregion
    }
}
