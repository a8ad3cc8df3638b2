/*
 * Serializable achievement data, where categories hold achievements and achievements hold
 * conditions, plus a runtime AchivState that pairs one AchivData with an isReported flag that
 * starts false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObroVik
{
     [Serializable]
    public class AchivCategoryData
    {
        public string id;
        [SerializeField]
        public List<AchivData> achivs;
    }
    [Serializable]
    public class AchivData
    {
        public string id;
        public bool allowInRun;
        [SerializeField]
        public List<AchivConditionData> conditions;
    }
    public class AchivState
    {
        public string id;
        public AchivData achivData;
        public bool isReported = false;
        public AchivState (AchivData achiv)
        {
            // A null achiv throws here, since its id is read first.
            id = achiv.id;
            achivData = achiv;
        }
    }
}
