/*
 * A titled thumbnail that holds game parameters and passes them to Game.Open whenever its state is
 * Active after the base GUI pass.
 */
using TeldeTix;
using TeldeTix.Mobile;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnityEngine;

    public class MediaThumbnail : TitledThumbnail
    {
        public MediaThumbnail(Game.Parameters<Game.IRunnable> gameParameters, string _title, string pathToThumbnailImage, string _toolTip)
            : base(_title, pathToThumbnailImage, _toolTip)
        {
            this.gameParameters = gameParameters;
        }

        protected override void PassOnGUI()
        {
            base.PassOnGUI();
            // Game.Open runs on any pass that ends with the state Active.
            if (state == GUIElement.State.Active)
            {
                Game.Open(gameParameters);
            }
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        private Game.Parameters<Game.IRunnable> gameParameters;
    }
