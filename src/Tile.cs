using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The four elements. Elements of the same parity are opposites: fire with water, wind with earth.
/// </summary>
public enum tileElement
{
    fire,  //0
    wind,  //1
    water, //2
    earth  //3
}

/// <summary>
/// One board cell. Child 0 is the tile's picture, which the move animations slide and put back;
/// it shows the fields every frame, and nothing while number is 0.
/// </summary>
public class Tile : MonoBehaviour
{
    public int number;
    public tileElement element;
    public bool isSpecial;
    public bool isMerged;

    public void SetUpTile(int number, tileElement element, bool isSpecial = false)
    {
        this.number = number;
        this.element = element;
        this.isSpecial = isSpecial;
    }

    public void triggerAnimation(string trigger)
    {
        transform.GetChild(0).GetComponent<Animator>().SetTrigger(trigger);
    }

    void Update()
    {
        Image image = transform.GetChild(0).GetComponent<Image>();
        image.enabled = number > 0;
        image.sprite = TileStyleHolder.Instance.ElementImages[(int)element];
        image.transform.GetChild(0).GetComponent<Text>().text = number > 0 ? number.ToString() : "";
    }
}
