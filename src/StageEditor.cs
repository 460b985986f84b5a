/*
 * Unity component exposing a title and three GameObject references to the Inspector.
 */
using UnityEngine;

public class StageEditor : MonoBehaviour
{
    public string title;
    public GameObject boxPlatGameObject;
    public GameObject boxObstacleGameObject;
    public GameObject grid;
}
