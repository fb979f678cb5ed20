/*
 * Stores an int hit-test value and a cursor, both set once in the constructor and read-only
 * afterwards.
 */
using System.Windows.Input;

namespace AtokPh
{
    public class MouseInfo
    {
        private readonly int mHitTest; 
        private readonly Cursor mCursor;

        public MouseInfo(int aHitTest, Cursor aCursorType)
        {
            mHitTest = aHitTest;
            mCursor = aCursorType;
        }

        public int HitTest { get { return mHitTest; } }
        public Cursor CursorType { get { return mCursor; } }
    }
}
