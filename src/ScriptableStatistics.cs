/*
 * Asset holding the list of achievement category data, editable in the inspector.
 */
namespace ObroVik{
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
[CreateAssetMenu (fileName = "StatisticsData", menuName = "ObroVik/Statistics Data")]
public class ScriptableStatistics : ScriptableObject {
	[SerializeField]public List<AchivCategoryData> achivCategories;

}
}
