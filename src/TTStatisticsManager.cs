using System.Collections.Generic;

namespace ObroVik
{
    /// <summary>
    /// Counts the game's stats per run, per row and in total, and reports achievements once their
    /// conditions hold. Totals, maxima and reported achievements are kept in TTPlayerPrefs.
    /// </summary>
    public class TTStatisticsManager : TTBehaviour
    {
        private Dictionary<string, int> runValues = new Dictionary<string, int>();
        private Dictionary<string, int> rowValues = new Dictionary<string, int>();
        private List<AchivState> achivs;

        /// <summary>
        /// Built on first use, after the data is loaded, with the reported flags kept in prefs.
        /// </summary>
        private List<AchivState> Achivs
        {
            get
            {
                if (achivs == null)
                {
                    achivs = new List<AchivState>();
                    foreach (AchivCategoryData category in dataHolder.statisticsData.achivCategories)
                    {
                        foreach (AchivData achiv in category.achivs)
                        {
                            achivs.Add(new AchivState(achiv) { isReported = TTPlayerPrefs.GetBool("AchivReported_" + achiv.id) });
                        }
                    }
                }
                return achivs;
            }
        }

        public override void OnRunEnter()
        {
            runValues.Clear();
        }

        public override void OnRunExit()
        {
            CheckAchivs();
        }

        /// <summary>
        /// Adds value to the run, the row and the total, and raises the maxima.
        /// </summary>
        public void CountStat(string id, int value = 1)
        {
            runValues[id] = GetStatValueInRun(id) + value;
            TTPlayerPrefs.SetInt("StatTotal_" + id, GetStatValueTotal(id) + value);
            if (runValues[id] > GetStatMaxInRun(id))
            {
                TTPlayerPrefs.SetInt("StatMaxInRun_" + id, runValues[id]);
            }
            ReportResetEventInRow(id, GetStatValueInRow(id) + value);
        }

        /// <summary>
        /// Sets the row value, e.g. 0 when a side hit breaks the perfect streak.
        /// </summary>
        public void ReportResetEventInRow(string id, int value)
        {
            rowValues[id] = value;
            if (value > GetStatMaxInRow(id))
            {
                TTPlayerPrefs.SetInt("StatMaxInRow_" + id, value);
            }
            CheckAchivs();
        }

        public new int GetStatValueInRun(string id)
        {
            int value;
            runValues.TryGetValue(id, out value);
            return value;
        }

        public new int GetStatValueInRow(string id)
        {
            int value;
            rowValues.TryGetValue(id, out value);
            return value;
        }

        public new int GetStatValueTotal(string id)
        {
            return TTPlayerPrefs.GetInt("StatTotal_" + id);
        }

        public new int GetStatMaxInRun(string id)
        {
            return TTPlayerPrefs.GetInt("StatMaxInRun_" + id);
        }

        public new int GetStatMaxInRow(string id)
        {
            return TTPlayerPrefs.GetInt("StatMaxInRow_" + id);
        }

        /// <summary>
        /// The caller wipes TTPlayerPrefs first; this drops the values and states held here.
        /// </summary>
        public void DebugResetGame()
        {
            runValues.Clear();
            rowValues.Clear();
            achivs = null;
        }

        /// <summary>
        /// Reports each unsent achievement whose conditions all hold; in a run only those with
        /// allowInRun. It counts as sent only when the wrapper says so.
        /// </summary>
        private void CheckAchivs()
        {
            foreach (AchivState achiv in Achivs)
            {
                if (!achiv.isReported && (IsInMenu() || achiv.achivData.allowInRun)
                    && achiv.achivData.conditions.TrueForAll(c => GetStatValue(c) >= c.minValue))
                {
                    achiv.isReported = PSDKWrapper.Instance.RequestReportAchivement(achiv.id);
                    TTPlayerPrefs.SetBool("AchivReported_" + achiv.id, achiv.isReported);
                }
            }
        }

        private int GetStatValue(AchivConditionData condition)
        {
            switch (condition.statValue)
            {
                case AchivConditionData.StatValue.InRun: return GetStatValueInRun(condition.statId);
                case AchivConditionData.StatValue.InRow: return GetStatValueInRow(condition.statId);
                case AchivConditionData.StatValue.Total: return GetStatValueTotal(condition.statId);
                case AchivConditionData.StatValue.MaxInRun: return GetStatMaxInRun(condition.statId);
                default: return GetStatMaxInRow(condition.statId);
            }
        }
    }
}
