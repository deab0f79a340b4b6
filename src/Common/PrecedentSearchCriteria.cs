/*
 * Holds the three lists of ids that a precedent search is limited to: areas of law, agreements and
 * governing laws.
 */
using System.Collections.ObjectModel;

namespace Telbeno.Lmo.Common
{
    /// <summary>
    /// The ids a precedent search is limited to.
    /// </summary>
    public class PrecedentSearchCriteria
    {
        /// <summary>
        /// Each list is created empty and can't be replaced, because the properties only have
        /// getters; callers change its items instead.
        /// </summary>
        private readonly Collection<string> m_clauseAreaOfLaw = new Collection<string>();
        private readonly Collection<string> m_clausesAgreement = new Collection<string>();
        private readonly Collection<string> m_clausesGoverningLaw = new Collection<string>();

        public Collection<string> ClauseAreaOfLaw
        {
            get { return m_clauseAreaOfLaw; }
        }

        public Collection<string> ClausesAgreement
        {
            get { return m_clausesAgreement; }
        }

        public Collection<string> ClausesGoverningLaw
        {
            get { return m_clausesGoverningLaw; }
        }
    }
}
