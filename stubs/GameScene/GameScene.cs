// Stand-in for the game scenes' own part: the games that the category items, Game.Open and Nav start
// are not part of this code. Their scene holds the client overlay (IntroBehaviour) on the same
// GameObject as this stand-in, which plays the part that IntroBehaviour.InGame asks of a client scene:
// InGame is true while the game plays; Escape ends the game, sets InGame false and goes back to the
// main menu through Nav.
using TeldeTix;
using UnityEngine;

public class GameScene : MonoBehaviour
{
    private IntroBehaviour intro;

    private void Start()
    {
        intro = GetComponent<IntroBehaviour>();

        // A scene sets the session kind of its game on its overlay; the category item it was opened for names it.
        ITrainingCategoryItem item = Game.Current.Data as ITrainingCategoryItem;
        if (item != null && item.Name == gameObject.name)
        {
            intro.SessionType = item.SessionType;
            intro.SessionSubtype = item.SessionSubtype;
        }

        Debug.Log("Game scene " + gameObject.name + ": playing");
        intro.InGame = true;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Debug.Log("Game scene " + gameObject.name + ": left");
            intro.InGame = false;
            Nav.instance.OpenSection(Nav.Section.MainMenu);
        }
    }
}
