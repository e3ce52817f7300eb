/*
 * Draws a screen-transition curtain of 11 vertical lines placed under Container by a
 * GridLayoutGroup. One instance, held in ins, survives scene loads. WaitFadeIn plays
 * "TranslateFilterIn" in pairs from both edges inward, 0.04 s apart, and ends with the centre
 * line. WaitFadeOut runs from the centre outward, then hides the lines and Container. Both methods
 * return 0.04 × 11 + 0.4 = 0.84 seconds for callers to wait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TranslateFilter : MonoBehaviour
{
    private const int numOfFilter = 11;
    private const float seperateTime = 0.04f;
    private const float extraWaitingTime = 0.4f;
    private GameObject[] FilterArray = new GameObject[numOfFilter];
    private GridLayoutGroup grid;
    public GameObject Container;

    [HideInInspector]public static TranslateFilter ins;

    void Awake()
    {
        if (ins == null)
        {
            ins = this;

            DontDestroyOnLoad(gameObject);
            // Init runs only for the surviving instance, so Container must already be set when
            // Awake runs.
            Init();
        }
        else if (ins != this)
            Destroy(gameObject);
    }

    // Use this for initialization
    void Start ()
    {
        // Lets the grid place the lines for one frame, then disables it so later layout passes no
        // longer move them.
        StartCoroutine(removeGrid());
    }

    private void Init() {
        grid = Container.AddComponent<GridLayoutGroup>();
        // Each cell is one eleventh of the screen width and the full screen height.
        grid.cellSize = new Vector2(Screen.width / (float)numOfFilter, Screen.height);

        var prefab = Resources.Load<GameObject>("TranslateFilterLine");

        for (var i = 0; i < numOfFilter; i++)
        {
            FilterArray[i] = Instantiate(prefab, Container.transform);
        }
    }

    private IEnumerator removeGrid()
    {
        yield return null;
        grid.enabled = false;
    }

    public float WaitFadeIn()
    {
        StartCoroutine(FadeInAnim());
        return seperateTime * numOfFilter + extraWaitingTime;
    }

    public float WaitFadeOut()
    {
        StartCoroutine(FadeOutAnim());
        return seperateTime * numOfFilter + extraWaitingTime;
    }

    /// <summary>
    /// Activates one line and plays its in or out clip.
    /// </summary>
    private void FadeLine(GameObject line, bool isIn)
    {
        line.SetActive(true);
        line.GetComponent<Animation>().Play(isIn ? "TranslateFilterIn" : "TranslateFilterOut");
    }

    private IEnumerator FadeInAnim()
    {
        Container.SetActive(true);

        // numOfFilter / 2 is 5, so the pairs are (0,10), (1,9) through (4,8); the centre line,
        // index 5, is started after the loop.
        for (var i = 0; i < numOfFilter / 2; i++)
        {
            FilterArray[i].SetActive(true);
            FilterArray[i].GetComponent<Animation>().Play("TranslateFilterIn");

            FilterArray[numOfFilter - i - 1].SetActive(true);
            FilterArray[numOfFilter - i - 1].GetComponent<Animation>().Play("TranslateFilterIn");

            yield return new WaitForSeconds(seperateTime);
        }

        FilterArray[numOfFilter / 2].SetActive(true);
        FilterArray[numOfFilter / 2].GetComponent<Animation>().Play("TranslateFilterIn");
    }

    private IEnumerator FadeOutAnim()
    {
        FilterArray[numOfFilter / 2].GetComponent<Animation>().Play("TranslateFilterOut");
        yield return new WaitForSeconds(seperateTime);

        // i runs from 5 down to 1, giving the pairs (6,4), (7,3) through (10,0), the reverse of
        // the fade-in order.
        for (var i = numOfFilter / 2; i > 0; i--)
        {
            FilterArray[numOfFilter - i].GetComponent<Animation>().Play("TranslateFilterOut");
            FilterArray[i - 1].GetComponent<Animation>().Play("TranslateFilterOut");

            yield return new WaitForSeconds(seperateTime);
        }

        // Gives the last out-clips time to play before the lines and Container are deactivated.
        yield return new WaitForSeconds(extraWaitingTime);
        for (var i = 0; i < numOfFilter; i++)
        {
            FilterArray[i].SetActive(false);
        }
        Container.SetActive(false);
    }

}
