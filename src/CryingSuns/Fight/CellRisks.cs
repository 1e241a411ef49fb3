/*
 * Keeps the risks applied to one cell, each pairing a value and a risk type with the ITeamed that
 * caused it, and sums them on request. AddRisk and RemoveAllRisksFrom change the list and then
 * raise OnRiskChanged. The two getters only read the list. GetRiskOf totals the risks caused by a
 * given source, and GetRiskFor totals the risks caused by sources that the given team is not
 * allied with.
 */
namespace CryingSuns.Fight
{
    using System.Collections.Generic;

    using CryingSuns.PlayerStatus;

    using UnityEngine.Events;

    public class CellRisks
    {
        public UnityAction OnRiskChanged;

        public struct CellRisk
        {
            public float value;
            public CellRiskType type;
            public ITeamed source;
        }

        private List<CellRisk> risks = new List<CellRisk>();

        public void AddRisk(ITeamed _source, CellRiskType _type, float _riskValue)
        {
            this.risks.Add(new CellRisk() { value = _riskValue, type = _type, source = _source });
            if (OnRiskChanged != null)
            {
                OnRiskChanged();
            }
        }

        /// <summary>
        /// Walks the list backwards so that RemoveAt does not shift entries that have not been
        /// checked yet. A null _type removes every risk of that source. OnRiskChanged fires even
        /// when nothing matched.
        /// </summary>
        public void RemoveAllRisksFrom(ITeamed _source, CellRiskType? _type = null)
        {
            for (var i = this.risks.Count - 1; i >= 0; i--)
            {
                if ((this.risks[i].source == _source)
                    && (_type == null || _type == this.risks[i].type))
                {
                    this.risks.RemoveAt(i);
                }
            }
            if (OnRiskChanged != null)
            {
                OnRiskChanged();
            }
        }

        public float GetRiskOf(ITeamed _source = null, CellRiskType? _type = null)
        {
            var outValue = 0.0f;
            foreach (var currentRisk in this.risks)
            {
                // When a source is given, acceptedSource already requires the very same object, so
                // the team test adds nothing. Called with no arguments, every stored risk passes
                // and the whole list is summed.
                var sameTeam = _source == null || currentRisk.source.Team == _source.Team;
                var acceptedType = _type == null || _type.Value == currentRisk.type;
                var acceptedSource = _source == null || _source == currentRisk.source;
                if (sameTeam && acceptedType && acceptedSource)
                {
                    outValue += currentRisk.value;
                }
            }
            return outValue;
        }

        public float GetRiskFor(Team _team, CellRiskType? _type = null)
        {
            var outValue = 0.0f;
            foreach (var currentRisk in this.risks)
            {
                // Sums the risks whose source is not an ally of _team. For example, with risks of
                // 2 from an enemy and 3 from an ally, GetRiskFor returns 2.
                var notSameTeam = !_team.IsAllyOf(currentRisk.source);
                var acceptedType = _type == null || _type.Value == currentRisk.type;
                if (notSameTeam && acceptedType)
                {
                    outValue += currentRisk.value;
                }
            }
            return outValue;
        }
    }
}
