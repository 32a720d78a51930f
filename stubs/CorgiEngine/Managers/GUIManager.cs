// Stand-in for the Corgi Engine's GUIManager (as this game had it): the main canvas, the HUD, pause and map screens shown
// and hidden, the points display refreshed from the game's points, and the map saved before a death.
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    public class GUIManager : Singleton<GUIManager>
    {
        public Canvas MainCanvas;
        public GameObject HUD;
        public GameObject PauseScreen;
        public GameObject MapScreen;

        public int DisplayedPoints { get; protected set; }
        public bool Paused { get; protected set; }
        public bool MapOpen { get; protected set; }

        public virtual void SetPause(bool state)
        {
            Paused = state;
            if (PauseScreen != null) PauseScreen.SetActive(state);
        }

        public virtual void SetMap(bool state)
        {
            MapOpen = state;
            if (MapScreen != null) MapScreen.SetActive(state);
        }

        protected virtual void SetHUDActive(bool state)
        {
            if (HUD != null) HUD.SetActive(state);
        }

        public virtual void HideHUD() => SetHUDActive(false);

        public virtual void ShowHUD() => SetHUDActive(true);

        // Shows the game's points (the GameManager holds them).
        public virtual void RefreshPoints()
        {
            // Only DisplayedPoints is set here, while Corgi's GUIManager writes the points into
            // its points text.
            DisplayedPoints = GameLink.Get("Points", 0);
        }

        // Saves the explored map: the game's fog of war keeps it (its SaveFog).
        public virtual void SaveMap()
        {
            foreach (var mb in FindObjectsOfType<MonoBehaviour>())
                if (Messages.Has(mb, "SaveFog")) Messages.Call(mb, "SaveFog");
        }
    }
}
