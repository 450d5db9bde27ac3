/*
 * Keeps one shared instance of each burning engine, built lazily on the first read of its property
 * and returned unchanged on every later read, so callers need no setup step or call order.
 */
using RocketDivision.StarBurnX;
using NMSDVDXLib;

namespace CDBurnerXP.Burning
{
    /// <summary>
    /// The two burning engines, each created on first use and then kept.
    /// </summary>
    static class BurningEngine
    {
        private static StarBurnX m_StarBurnEngine;
        private static DVDBurnerX m_NmsEngine;

        public static StarBurnX StarBurnEngine
        {
            get
            {
                // An engine is built only when a caller first reads this property.
                if (m_StarBurnEngine == null) m_StarBurnEngine = new StarBurnX();
                return m_StarBurnEngine;
            }
        }

        public static DVDBurnerX NmsEngine
        {
            get
            {
                // Built on first read, like the StarBurnX engine.
                if (m_NmsEngine == null) m_NmsEngine = new DVDBurnerX();
                return m_NmsEngine;
            }
        }
    }
}
