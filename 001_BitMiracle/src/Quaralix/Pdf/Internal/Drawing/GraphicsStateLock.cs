/*
 * Saves drawing-output state when constructed and restores it on Dispose, so a using block
 * brackets temporary drawing changes. The flag chooses a full or an essential save, and the stored
 * flag picks the matching restore.
 */
using System;

namespace BitMiracle.Quaralix.Pdf.Internal.Drawing
{
    internal class GraphicsStateLock : IDisposable
    {
        #region Private fields

        private IDrawOutput m_output;
        private bool m_saveFullState;

        #endregion

        #region Constructor

        public GraphicsStateLock(IDrawOutput output, bool saveFullState)
        {
            if (output == null)
                throw new ArgumentNullException("output");

            m_output = output;
            m_saveFullState = saveFullState;

            if (m_saveFullState)
                m_output.SaveGraphicsState();
            else
                m_output.SaveEssentialState();
        }

        #endregion

        #region IDisposable implementation

        public void Dispose()
        {
            // Reads the flag kept by the constructor, so each restore matches the kind of save
            // made.
            if (m_saveFullState)
                m_output.RestoreGraphicsState();
            else
                m_output.RestoreEssentialState();
        }

        #endregion
    }
}
