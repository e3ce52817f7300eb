/*
 * Turns arrow-key presses and pointer swipes into moves, each started as a coroutine on the
 * GameManager taken from the same GameObject in Awake. Update polls the keys every frame. A swipe
 * is measured from the position stored in OnPointerDown to the position at OnPointerUp, so a press
 * must come before its release.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class InputManager : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    private GameManager gm;

    /// <summary>
    /// Mouse position at pointer-down, read again in OnPointerUp.
    /// </summary>
    private Vector3 inputStartPosition;

    void Awake()
    {
        gm = GetComponent<GameManager>();
    }

    void Update()
    {
        // GetKeyDown is true only on the frame a key goes down, so a held key starts one move
        // coroutine.
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            gm.StartCoroutine(gm.moveCoroutine(MoveDirection.up));
        }

        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            gm.StartCoroutine(gm.moveCoroutine(MoveDirection.down));
        }

        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            gm.StartCoroutine(gm.moveCoroutine(MoveDirection.left));
        }

        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            gm.StartCoroutine(gm.moveCoroutine(MoveDirection.right));
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        inputStartPosition = Input.mousePosition;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Vector3 pos1 = Input.mousePosition;

        // Drags of 100 pixels or less count as taps and start no move.
        if (Vector3.Distance(inputStartPosition, pos1) > 100)
        {
            Vector3 dis = pos1 - inputStartPosition;

            // Vector2.Angle gives 0 to 180 degrees. The sign from the vertical direction and the
            // 1/30 scale turn that into signed 30-degree bins, negative when the drag ends lower.
            // For example, a drag 20 degrees below the right direction gives -0.67, which floors
            // to -1, so the move is right.
            var signedBinScale = (pos1.y < inputStartPosition.y ?  -1 : 1) * (1 / 30f);

            switch (Mathf.FloorToInt(Vector2.Angle(Vector2.right, dis) * signedBinScale))
            {
                case -1: //right ~  30
                case  0:
                    gm.StartCoroutine(gm.moveCoroutine(MoveDirection.right));
                    break;
                case  2: // 60 ~  90
                case  3:
                    gm.StartCoroutine(gm.moveCoroutine(MoveDirection.up));
                    break;
                case -6: // 150 ~ 180
                case  5:
                case  6:
                    gm.StartCoroutine(gm.moveCoroutine(MoveDirection.left));
                    break;
                case -4: // 240 ~ 270
                case -3:
                    gm.StartCoroutine(gm.moveCoroutine(MoveDirection.down));
                    break;

                // Bins 1, 4, -2 and -5 are the diagonal 30 to 60 degree bands; they start no move.
                default: // 정해지지 않은 영역
                    break;
            }
        }
    }
}
