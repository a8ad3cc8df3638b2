/*
 * Chooses a performance level once from the device's memory, then sets quality, light mode and
 * which scene objects are active. Initialize then creates the floor, after the static isLightMode
 * flag is set, because FloorManager and FloorTile read that flag.
 */
using System.Collections.Generic;
using UnityEngine;
using ObroVik;

namespace ObroVik
{
    public class PerformanceLevelController : TTBehaviour
    {
        
        private int performanceLevel = 1;
        public static bool isLightMode;
        
        
        [Header("Sky")]
        public List<GameObject> deactivateInLightMode = new List<GameObject>();
        public List<GameObject> activateInLightMode = new List<GameObject>();
        
        public SpectrumManager spectrum;
        
        public FloorManager floor;

        public BallTrajectory trajectory;
        
        private bool initialized = false;

        public override void Awake()
        {
            base.Awake();

        }

        public void Initialize()
        {
            if (!initialized)
            {
                initialized = true;
                
                // systemMemorySize is in megabytes. Above 2800 gives level 3, above 1500 gives
                // level 2, and anything else gives level 1. For example, 2048 MB gives level 2,
                // quality index 1, and light mode.
                if (SystemInfo.systemMemorySize > 2800)
                {
                    performanceLevel = 3;
                }
                else if (SystemInfo.systemMemorySize > 1500)
                {
                    performanceLevel = 2;
                }
                else
                {
                    performanceLevel = 1;
                }
                // Quality levels are indexed from zero, so level 1 maps to index 0. Passing true
                // also applies the expensive changes.
                QualitySettings.SetQualityLevel(performanceLevel - 1, true);
                // Light mode covers every level below 3.
                isLightMode = performanceLevel < 3;
                if (performanceLevel < 3)
                {
                    spectrum.SetLightMode();
                    trajectory.SetLightMode();
                }
            
                foreach (GameObject go in deactivateInLightMode)
                {
                    go.SetActive(performanceLevel == 3);   
                }
            
                foreach (GameObject go in activateInLightMode)
                {
                    go.SetActive(performanceLevel < 3);   
                }
            
                // This comes last so the floor picks its prefab and parallax settings from the
                // light-mode flag just set.
                floor.StartPassive();
                
            }

        }

        public void OveridePerformanceByQA()
        {
            
            
        }
    }
}
