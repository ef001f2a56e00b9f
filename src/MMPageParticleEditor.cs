/*
 * Builds the Particle Editor page of the main menu: it chooses preset packs from the connected
 * biofeedback device and the user's feedback mode, and shows each preset as a thumbnail in a
 * scrolling container. Each thumbnail carries a Display request that opens "ParticleEditor" with
 * that preset's .par settings file. InitPage must run before the other overrides, because it fills
 * the container and creates the tooltip that PassOnGUIPage and the hover callback use. After that,
 * LayoutPage places the container, and PassOnGUIPage draws it each GUI pass, while hovering a
 * thumbnail moves, sizes and fills one shared tooltip.
 */
using System;
using UnityEngine;
using static Game;
using TeldeTix;
using TeldeTix.Biofeedback;
using TeldeTix.Biofeedback.Extensions;
using TeldeTix.Mobile;

public class MMPageParticleEditor : MMPageBase
{
	#region Types

    /// <summary>
    /// One preset entry: the title shown under the thumbnail, the relative .par settings path
    /// passed to the particle editor, the thumbnail texture path, and the tooltip text handed to
    /// the thumbnail.
    /// </summary>
    public struct ThumbData
    {
        public ThumbData(string _name, string _setting, string _tex, string tt)
        {
            name = _name;
            setting = _setting;
            tex = _tex;
            toolTipText = tt;
        }

        public string name;
        public string setting;
        public string tex;
        public string toolTipText;
    };

	/// <summary>
	/// A named group of presets; name is the key that GetThumbPack matches against, and description
	/// becomes the group's heading in the thumbnail container.
	/// </summary>
	public struct ThumbPack
	{
		/// <summary>
		/// The description is the second argument but is stored after thumbs, so keep argument
		/// order in mind when adding packs.
		/// </summary>
		public ThumbPack(string _name, string _desc, ThumbData[] _thumbs)
		{
			name = _name;
			thumbs = _thumbs;
			description = _desc;
		}

		public string name;
		public string description;
		/// <summary>
		/// Left null in the empty pack that GetThumbPack returns when no name matches, which is why
		/// InitPage checks for null before reading Length.
		/// </summary>
		public ThumbData[] thumbs;
	};

	#endregion

	#region Member Variables

    private const int numPacks = 4;

    /// <summary>
    /// Static preset table searched by name in array order, so if two packs shared a name only the
    /// first could ever be displayed; the packs with string.Empty descriptions get groups with an
    /// empty heading.
    /// </summary>
    private static readonly ThumbPack[] thumbPacks = 
    {
		new ThumbPack("HRV", "HR Smoothness",
		              new ThumbData[]{
			new ThumbData("Andromeda","presets\\heart_coherence\\Andromeda_Set\\Andromeda.par","thumbs/Andromeda", 
			              "Increate heart coherence to make a large, colorful spinning spiral shape appear and increase the music volume."),
			new ThumbData("Lotus","presets\\heart_coherence\\Lotus_Set\\Lotus.par", "thumbs/Lotus",
			              "Increase heart coherence to make the light flow."),
			new ThumbData("Flying","presets\\heart_coherence\\Flying_Set\\Flying.par", "thumbs/Flying",
			              "Increate heart coherence to make the characters flt across the screenand increase the music volume."),
			new ThumbData("Lava Lamp","presets\\heart_coherence\\LavaLamp_Set\\LavaLamp.par", "thumbs/LavaLamp",
			              "Increase heart coherence to make the lava bubbles appear and rise up."),
			new ThumbData("Trainer","presets\\heart_coherence\\_Trainer.par", "thumbs/Trainer",
			              "The blue are red colors show your heart beating."),
			new ThumbData("Candle Holder","presets\\heart_coherence\\CandleHolder.par", "thumbs/CandleHolder",
			              "Increase heart coherence to make the flame and music appear."),
			new ThumbData("Complex Circles","presets\\heart_coherence\\ComplexCircles.par", "thumbs/ComplexCircles",
			              "The circles grow large as your heart beats."),
			new ThumbData("Complex Morphing","presets\\heart_coherence\\ComplexMorphing.par", "thumbs/ComplexMorphing",
			              "The shape moves as your heart beats."),
			new ThumbData("Complex Tornado","presets\\heart_coherence\\ComplexTornado.par", "thumbs/ComplexTornado",
			              "The tornado pulses as your heart beats."),
			new ThumbData("Fire Rising","presets\\heart_coherence\\FireRising.par", "thumbs/FireRising",
			              "Increase heart coherence to make the fire appear and rise up the screen."),
			new ThumbData("Fish","presets\\heart_coherence\\Fish.par", "thumbs/Fish",
			              "Increase heart coherence to make fish appear and swim left and make music appear."),
			new ThumbData("Flowers","presets\\heart_coherence\\Flowers.par", "thumbs/Flowers",
			              "Increase heart coherence to make the flowers grow larger and to make music appear."),
			new ThumbData("Hearts","presets\\heart_coherence\\Hearts.par", "thumbs/Hearts",
			              "Increase heart coherence to make hearts appear and grow large and to make music appear."),
			new ThumbData("Piano","presets\\heart_coherence\\Piano.par", "thumbs/Piano",
			              "Increase heart coherence to make rainbow music notes appear."),
			new ThumbData("Purple Hearts","presets\\heart_coherence\\PurpleHearts.par", "thumbs/PurpleHearts",
			              "Increase heart coherence to make purple hearts flow and increase the music volume."),
			new ThumbData("Rainbow Hills","presets\\heart_coherence\\RainbowHills.par", "thumbs/RainbowHills",
			              "Increase heart coherence to make large rainbow waves and make music appear."),
			new ThumbData("Snow Fall","presets\\heart_coherence\\SnowFall.par", "thumbs/SnowFall",
			              "Increase heart coherence to melt the snow and remove the music."),
			new ThumbData("Superhero To Saturn","presets\\heart_coherence\\SuperheroToSaturn.par", "thumbs/SuperheroToSaturn",
			              "Increase heart coherence to make the superheros fly all the way to Seturn."),
			new ThumbData("Warp 1","presets\\heart_coherence\\Warp1.par", "thumbs/Warp1",
			              "Increase heart coherence to make the stars appear, then flty though the stars."),
			new ThumbData("Waterfall","presets\\heart_coherence\\Waterfall.par", "thumbs/Waterfall",
			              "Increase heart coherence to make the water fall and the music appear."),
		}),
		new ThumbPack("SCL", "Skin Conductance Level",
		              new ThumbData[]{
			new ThumbData("Andromeda","presets\\sweat_relaxation\\Andromeda_Set\\Andromeda.par", "thumbs/Andromeda",
			              "Relax your mind, calm your body and watch a large, colorful spinning shape emerge and make music louder."),
			new ThumbData("Lotus","presets\\sweat_relaxation\\Lotus_Set\\Lotus.par", "thumbs/Lotus",
			              "Calm your mind and body, stabilizing your sweat changes."),
			new ThumbData("Flying","presets\\sweat_relaxation\\Flying_Set\\Flying.par", "thumbs/Flying",
			              "Relax and quiet your mind and body to stabilize you skin sweat."),
			new ThumbData("Lava Lamp","presets\\sweat_relaxation\\LavaLamp_Set\\LavaLamp.par", "thumbs/LavaLamp",
			              "Relax your mind and body (reduce skin sweat) to make lava bubbles rise up and increase music."),
			new ThumbData("Trainer","presets\\sweat_relaxation\\_Trainer.par", "thumbs/Trainer",
			              "During a startle response or moment of stress or excitement your fingers become sweaty."),
			new ThumbData("Complex Blobs","presets\\sweat_relaxation\\ComplexBlobs.par", "thumbs/ComplexBlobs",
			              "During a startle response or stress your fingers become sweatier and the blob shoots down."),
			new ThumbData("Complex Horizontal","presets\\sweat_relaxation\\ComplexHorizontal.par", "thumbs/ComplexHorizontal",
			              "Keep your mind clear to keep your sweat activity stable, increase the music and increase the trails and size of object."),
			new ThumbData("Fish","presets\\sweat_relaxation\\Fish.par", "thumbs/Fish",
			              "Relax (reduce finger sweat) to make fish appear and swim left and to make the music appear."),
			new ThumbData("Midpoint","presets\\sweat_relaxation\\Midpoint.par", "thumbs/Midpoint",
			              "Move this object at or above the middle of the screen by staying calm and relaxed."),
			new ThumbData("Mountain Flare","presets\\sweat_relaxation\\MountainFlare.par", "thumbs/MountainFlare",
			              "Focus on the center light of the mountain and allow all other thoughts to disappear. As your attention focues let your body relaxed and very still."),
			new ThumbData("Night Sky","presets\\sweat_relaxation\\NightSky.par", "thumbs/NightSky",
				          "Imagine you are getting so relaxed you are falling asleep."),
			new ThumbData("Snow Fall","presets\\sweat_relaxation\\SnowFall.par", "thumbs/SnowFall",
			              "Deeply relax (reduce finger sweat) to make the snow disappear."),
			new ThumbData("Warp 5","presets\\sweat_relaxation\\Warp5.par", "thumbs/Warp5",
				          "Clear your mind."),
			new ThumbData("Wake Up","presets\\sweat_relaxation\\WakeUp.par", "thumbs/WakeUp",
			              "Try to get exited and awake to make the fireworks turn yellow and shoot out."),
        }),
		new ThumbPack("HRVSCL", "HR + SCL",
		              new ThumbData[]{
			new ThumbData("Andromeda","presets\\heart_and_sweat\\Andromeda_Set\\Andromeda.par", "thumbs/Andromeda",
			              "Keep sweat activity stable by maintaining a clear mind and relaxed, still body."),
			new ThumbData("Lotus","presets\\heart_and_sweat\\Lotus_Set\\Lotus.par", "thumbs/Lotus",
			              "Keep sweat activity stable by maintaining a clear mind and relaxed, still body."),
			new ThumbData("Shapes","presets\\heart_and_sweat\\Shapes_Set\\Shapes.par", "thumbs/Shapes",
			              "Keep sweat activity stable by maintaining a clear mind and relaxed, still body."),
			new ThumbData("Trainer","presets\\heart_and_sweat\\_Trainer.par", "thumbs/Trainer",
				          "Excitement or tension will change sweat activity lowering the music and moving the line to left."),
			new ThumbData("Candle Flame","presets\\heart_and_sweat\\CandleFlame.par", "thumbs/CandleFlame",
			              "Increase heart coherence to make the flame rise and increase the music."),
			new ThumbData("Centering","presets\\heart_and_sweat\\Centering.par", "thumbs/Centering",
			              "Bring all the rings together to form a single dot and DECREASE the music volume."),
			new ThumbData("Complex Rave","presets\\heart_and_sweat\\Complex_Rave.par", "thumbs/ComplexRave",
				          "Play and enjoy the changes."),
			new ThumbData("Complex Sparkles","presets\\heart_and_sweat\\Complex_Sparkles.par", "thumbs/ComplexSparkles",
				          "Play and enjoy the changes."),
			new ThumbData("Complex Stars","presets\\heart_and_sweat\\Complex_Stars.par", "thumbs/ComplexStars",
				          "Play and enjoy the changes."),
			new ThumbData("Complex Tornado","presets\\heart_and_sweat\\Complex_Tornado.par", "thumbs/ComplexTornado",
				          "Play and enjoy the changes."),
			new ThumbData("Complex Trainer","presets\\heart_and_sweat\\Complex_Trainer.par", "thumbs/ComplexTrainer",
			              "Relax and maintain constant sweat activity to mae the line long and increase the music volume."),
			new ThumbData("Dancer","presets\\heart_and_sweat\\Dancer.par", "thumbs/Dancer",
			              "Relax to make the spiraling trail large and fast. Increase the music volume."),
			new ThumbData("Dancing Stars","presets\\heart_and_sweat\\DancingStars.par", "thumbs/DancingStars",
			              "Reduce sweat to make the stars appear."),
			new ThumbData("Galaxy","presets\\heart_and_sweat\\Galaxy.par", "thumbs/Galaxy",
			              "Bring the moving galaxy shape to the right side of the screen and make it large. Increase the music volume."),
			new ThumbData("Rainbow Hourglass","presets\\heart_and_sweat\\RainbowHourglass.par", "thumbs/RainbowHourglass",
			              "Bring the triangle together to form a hourglass and make hourglass large (music doesn't change volume)."),
			new ThumbData("Star Location","presets\\heart_and_sweat\\StarLocation.par", "thumbs/StarLocation",
			              "Reduce sweat to move the pattern to the right and increase the music."),
			new ThumbData("Star Wake","presets\\heart_and_sweat\\StarWake.par", "thumbs/StarWake",
				          "Make a large wake of stars that move up and down the screen. Make the music fade in and fade out."),
		}),
		new ThumbPack("ER", string.Empty,
		              new ThumbData[]{
			new ThumbData("Andromeda","presets\\Andromeda_Set\\Andromeda.par", "thumbs/Andromeda",
				          "Create a large, colorful spinning spiral shape. Inscrease the music volume."),
			new ThumbData("Lotus","presets\\Lotus_Set\\Lotus.par", "thumbs/Lotus",
				          "Make rainbow light flow."),
			new ThumbData("Flying","presets\\Flying_Set\\Flying.par", "thumbs/Flying",
				          "Make the characters fly across the screen. Increase the music volume."),
			new ThumbData("Lava Lamp","presets\\LavaLamp_Set\\LavaLamp.par", "thumbs/LavaLamp",
				          "Make the lava lamp rise."),
			new ThumbData("Shapes","presets\\Shapes_Set\\Shapes.par", "thumbs/Shapes",
				          "Create a fast moving shape from the random dots."),
			new ThumbData("Butterfly","presets\\Butterfly.par", "thumbs/Butterfly",
				          "Make the butterflies large and moving. Increase the music volume."),
			new ThumbData("Candle Flame","presets\\CandleFlame.par", "thumbs/CandleFlame",
				          "Create a large yellow candle flame. Increase music volume."),
			new ThumbData("Dancer","presets\\Dancer.par", "thumbs/Dancer",
				          "Make the spiral large, fast and greenish. Increase music volume."),
			new ThumbData("Default/Fountain","presets\\Default.par", "thumbs/Fountain",
				          "Make the fountain large. Increase music volume."),
			new ThumbData("Cave","presets\\Cave.par", "thumbs/Cave",
				          "Make the water sparkle."),
			new ThumbData("Fire Rising","presets\\FireRising.par", "thumbs/FireRising",
				          "Make the fire rise to the top of the screen. Increase music volume."),
			new ThumbData("Fish","presets\\Fish.par", "thumbs/Fish",
				          "Get the fish to swim all the way to the left side of the screen before disappearing. Inscrease music volume."),
			new ThumbData("Flowers","presets\\Flowers.par", "thumbs/Flowers",
				          "Make the flowers larger. Increase music volume."),
			new ThumbData("Hearts","presets\\Hearts.par", "thumbs/Hearts",
				          "Make hearts appear and grow large. Increase music volume."),
			new ThumbData("Mandala","presets\\Mandala.par", "thumbs/Mandala",
				          "Create a mandala shape. Increase the music volume."),
			new ThumbData("Piano","presets\\Piano.par", "thumbs/Piano",
				          "Make musical notes appear and become large. Increase music volume."),
			new ThumbData("Rings","presets\\Rings.par", "thumbs/Rings",
				          "Make the rings move quickly outwards. Increase the music volume."),
			new ThumbData("Snow","presets\\SnowFall.par", "thumbs/SnowFall",
				          "Make snow appear. Increase music volume."),
			new ThumbData("Spray Direction","presets\\SprayDirection.par", "thumbs/SprayDirection",
				          "Make the spray shoot up and to the right. Increase the music volume."),
			new ThumbData("Star Mandala","presets\\StarMandala.par", "thumbs/StarMandala",
				          "Make a star mandala."),
			new ThumbData("Super Hero to Saturn","presets\\SuperheroToSaturn.par", "thumbs/SuperheroToSaturn",
				          "Make the superhero fly to Saturn. Increase the music volume."),
			new ThumbData("Waterfall","presets\\Waterfall.par", "thumbs/Waterfall",
				          "Make the waterfall move. Increase the music volume."),
        }),
		new ThumbPack("HM", string.Empty,
		              new ThumbData[]{
			new ThumbData("Andromeda","presets\\Other\\HeartMath\\Andromeda.par", "thumbs/Andromeda",
				          "Create a large, colorful spinning spiral shape. Inscrease the music volume."),
			new ThumbData("Lotus","presets\\Other\\HeartMath\\Lotus.par", "thumbs/Lotus",
				          "Make rainbow light flow."),
			new ThumbData("Lava Lamp","presets\\Other\\HeartMath\\LavaLamp.par", "thumbs/LavaLamp",
				          "Make the lava lamp rise."),
			new ThumbData("Butterfly","presets\\Other\\HeartMath\\Butterfly.par", "thumbs/Butterfly",
				          "Make the butterflies large and moving. Increase the music volume."),
			new ThumbData("Candle Flame","presets\\Other\\HeartMath\\CandleFlame.par", "thumbs/CandleFlame",
				          "Create a large yellow candle flame. Increase music volume."),
			new ThumbData("Dancer","presets\\Other\\HeartMath\\Dancer.par", "thumbs/Dancer",
				          "Make the spiral large, fast and greenish. Increase music volume."),
			new ThumbData("Default/Fountain","presets\\Other\\HeartMath\\Fountain.par", "thumbs/Fountain",
				          "Make the fountain large. Increase music volume."),
			new ThumbData("Fire Rising","presets\\Other\\HeartMath\\FireRising.par", "thumbs/FireRising",
				          "Make the fire rise to the top of the screen. Increase music volume."),
			new ThumbData("Fish","presets\\Other\\HeartMath\\Fish.par", "thumbs/Fish",
				          "Get the fish to swim all the way to the left side of the screen before disappearing. Inscrease music volume."),
			new ThumbData("Flowers","presets\\Other\\HeartMath\\Flowers.par", "thumbs/Flowers",
				          "Make the flowers larger. Increase music volume."),
			new ThumbData("Hearts","presets\\Other\\HeartMath\\Hearts.par", "thumbs/Hearts",
				          "Make hearts appear and grow large. Increase music volume."),
			new ThumbData("Galaxy","presets\\Other\\HeartMath\\Galaxy.par", "thumbs/Galaxy",
			              "Bring the moving galaxy shape to the right side of the screen and make it large. Increase the music volume."),
			new ThumbData("Mountain Flare","presets\\Other\\HeartMath\\MountainFlare.par", "thumbs/MountainFlare",
			              "Focus on the center light of the mountain and allow all other thoughts to disappear. As your attention focues let your body relaxed and very still."),
			new ThumbData("Piano","presets\\Other\\HeartMath\\Piano.par", "thumbs/Piano",
				          "Make musical notes appear and become large. Increase music volume."),
			new ThumbData("Snow","presets\\Other\\HeartMath\\SnowFall.par", "thumbs/SnowFall",
				          "Make snow appear. Increase music volume."),
			new ThumbData("Super Hero to Saturn","presets\\Other\\HeartMath\\SuperheroToSaturn.par", "thumbs/SuperheroToSaturn",
				          "Make the superhero fly to Saturn. Increase the music volume."),
			new ThumbData("Waterfall","presets\\Other\\HeartMath\\Waterfall.par", "thumbs/Waterfall",
				          "Make the waterfall move. Increase the music volume."),
        }),
    };

    /// <summary>
    /// Assigned only in InitPage from a shared "ToolTip Object" in the scene, so it is null until
    /// InitPage has run.
    /// </summary>
    protected ToolTip toolTip;

    /// <summary>
    /// Created with the page, so LayoutPage can set its frame even before any groups are added;
    /// InitPage appends groups and does not clear old ones.
    /// </summary>
    protected SVGUIGroupContainerView thumbnailContainer = new SVGUIGroupContainerView();

	private static string defaultTexture = "thumbs/standard";

	#endregion

	#region MainMenuNav.MMPage overrides

	/// <summary>
	/// Picks the pack names, turns every preset in them into a MediaThumbnail, adds one group per
	/// non-empty pack, then configures the container and finds or creates the tooltip.
	/// </summary>
	public override void InitPage(MainMenuNav.MMPage page)
    {
        // Fallback when there is no client, the build is not clinical, or no listed device or
        // feedback mode matches.
        string[] packsToDisplay = new []{"HRV"};
		// Only the clinical version looks at devices; the checks run in order WD, then HM or HMD,
		// then ER, and the first device found decides the packs.
		if(SVClient.instance != null && SVClient.instance.IsClinicalVersion)
		{
			// For the WD device the choice also depends on the active user's Feedback string; any
			// value other than "HRV" or "SCL" keeps the HRV-only default.
			if(SVClient.instance.DeviceExists("WD"))
			{
				// HRV feedback shows the heart packs plus the combined HR + SCL pack.
				if(ActiveUser.instance.Feedback == "HRV")
				{
					packsToDisplay = new []{"HRV","HRVSCL"};
                }
                else if (ActiveUser.instance.Feedback == "SCL")
				{
					// SCL feedback shows the skin conductance packs plus the combined pack.
					packsToDisplay = new []{"SCL","HRVSCL"};
                }
			}
			else if(SVClient.instance.DeviceExists("HM") || SVClient.instance.DeviceExists("HMD"))
			{
				// HM and HMD devices get the same HRV-only list as the default.
				packsToDisplay = new []{"HRV"};
            }
			else if(SVClient.instance.DeviceExists("ER"))
			{
				// An ER device gets only the ER pack, whose group has no heading because its
				// description is empty.
				packsToDisplay = new []{"ER"};
			}
		}

        // Groups are added in packsToDisplay order, so for example the WD with SCL case shows
        // "Skin Conductance Level" above "HR + SCL".
        foreach (string packName in packsToDisplay)
        {
            ThumbPack pack = GetThumbPack(packName);
            // Skips names that GetThumbPack could not find, as well as packs with no presets, so
            // no empty group is added.
            if (pack.thumbs != null && pack.thumbs.Length > 0)
            {
                // ind fills the array in table order, so thumbnails appear in the same order as
                // the ThumbData entries.
                var packElements = new GUIElement[pack.thumbs.Length];
                int ind = 0;
                foreach (ThumbData t in pack.thumbs)
                {
                    // Every thumbnail gets its own Display request naming "ParticleEditor" with
                    // that preset's settings file and calibration allowed, cast to
                    // Parameters<IRunnable> to fit the MediaThumbnail constructor.
                    packElements[ind++] = new MediaThumbnail((Parameters<IRunnable>)new Parameters<Display>
                          {
                              Data = new Display()
                              {
                                  Name = "ParticleEditor",
                                  SettingsFile = t.setting
                              },
                              CalibrationAllowed = true
                          },
                          t.name,
                          t.tex, t.toolTipText);
                }
                // The pack description becomes the group label shown above its thumbnails.
                SVGUIElementGroup packgroup = new SVGUIElementGroup(pack.description, packElements);
                thumbnailContainer.AddGroup(packgroup);
            }
        }
        // Spacing between thumbnails: 10 horizontally and 18 vertically.
        thumbnailContainer.InterElementSpacing = new Vector2(10,18);
        // Hover drives the tooltip; the selection callback is wired but its handler has an empty
        // body.
        thumbnailContainer.ElementHoverCallback = OnThumbnailHover;
        thumbnailContainer.ElementSelectionCallback = OnThumbnailSelected;

        thumbnailContainer.Title = "Particle Editor";
        // The container only scrolls vertically, which matches the "Scroll down" hint set in
        // LayoutPage.
        thumbnailContainer.AllowHorizontalScrolling = false;

        // The tooltip object is found by name, so every page that uses the same name shares one
        // tooltip and its settings.
        GameObject toolTipObject = GameObject.Find("ToolTip Object");
		
		// Creates the object and adds the component by type name only when no object with that
		// name exists yet.
		if (toolTipObject == null) 
		{
			toolTipObject = new GameObject("ToolTip Object");
			toolTipObject.AddComponent("ToolTip");
		}
		
		// Looked up by type name again, so this works both for a found object and for the one just
		// created.
		toolTip = (ToolTip)toolTipObject.GetComponent("ToolTip");
		
		// Half-second fades in and out.
		toolTip.FadeInTime = 0.5f;
		toolTip.FadeOutTime = 0.5f;
		toolTip.TimeToWaitBeforeDisplay = 0.3f;	// allow for mouse movement across other controls
		// The tooltip stays visible while the cursor is over the tracked thumbnail.
		toolTip.HidesIfHoveringOverTheTrackedArea = false;
		// Keeping this false makes OnThumbnailHover size and offset the tooltip against the
		// thumbnail rather than the cursor.
		toolTip.FollowsMouseCursor = false;
		// With MaxWidth set per thumbnail on hover, the tooltip width is fixed to the thumbnail's
		// width.
		toolTip.UseMaxWidthAsFixed = true;
    }
	
	/// <summary>
	/// Sets the left-bar instructions and fits the container to the content area given by the base
	/// page.
	/// </summary>
	public override void LayoutPage()
	{
		// Two blank lines separate the instruction from the scrolling hint.
		string menuText = "Choose a Particle Editor game from the thumbnails to the right." + "\n\n" + "Scroll down for more games.";
		MainMenuLayout.instance.SetLeftBarLabel(menuText);
        thumbnailContainer.Frame = mainContentRect;
    }
	
	/// <summary>
	/// Runs every GUI pass; it reads toolTip, so InitPage must have run first.
	/// </summary>
	public override void PassOnGUIPage()
    {
        // Mirrors the current GUI.enabled state before the container draws, so the tooltip is
        // switched off while the GUI is disabled.
        toolTip.enabled = GUI.enabled;
        // Draws the groups, which is where the hover callback gets its element.
        thumbnailContainer.PassOnGUI(); 
	}
	#endregion

	#region Private methods
    /// <summary>
    /// A non-null element shows the tooltip over that thumbnail's visible area; a null element
    /// hides it.
    /// </summary>
    protected void OnThumbnailHover(GUIElement element)
    {
        // A null element means nothing is hovered.
        if (element != null)
        {
            if (!toolTip.enabled)
            {
                toolTip.enabled = true;
            }
			// Uses the part of the thumbnail visible on screen, so a thumbnail partly scrolled out
			// of view is tracked only where it can be seen.
			Rect thumbnailRect = thumbnailContainer.GetVisibleScreenRect(element);

			toolTip.AreaToTrack = thumbnailRect;

            // Always true here because InitPage turns cursor following off.
            if (!toolTip.FollowsMouseCursor)
            {
                // Together with UseMaxWidthAsFixed, the tooltip is exactly as wide as the
                // thumbnail frame.
                toolTip.MaxWidth = element.Frame.width;
				Rect thumbnailVisibleRect = thumbnailContainer.GetVisibleRect(element);
				// The vertical offset moves the tooltip to the title row and subtracts the clipped
				// height; for example, a 120-high frame with 80 visible and TitleRect.y of 100
				// gives 100 - 40 = 60. The cast holds because InitPage only adds MediaThumbnail
				// elements.
				toolTip.OffsetRelativeToTheTrackedAreaOrigin = new Vector2(
                    0, ((MediaThumbnail)element).TitleRect.y -
						(element.Frame.height - thumbnailVisibleRect.height));
            }
			// Unity's GUI.tooltip holds the tooltip string of the control under the mouse in this
			// GUI pass, so the text comes from what the thumbnail drew and not directly from
			// ThumbData.
			toolTip.Text = GUI.tooltip;
        }
        else if (toolTip.enabled)
        {
            // Hides the tooltip only if it is showing, so repeated non-hover calls leave it
            // unchanged.
            toolTip.enabled = false;
        }
    }

    protected void OnThumbnailSelected(GUIElement element)
    {
    }

    /// <summary>
    /// Linear search of thumbPacks by exact, case-sensitive name; the first match wins.
    /// </summary>
    protected ThumbPack GetThumbPack(string packName)
    {
        // Fallback returned when nothing matches: empty name and description with null thumbs,
        // which callers must check.
        ThumbPack pack = new ThumbPack( string.Empty, string.Empty, null);

        foreach (ThumbPack p
            in thumbPacks)
        {
            // Plain string equality, so for example "hrv" would not match "HRV".
            if (packName == p.name)
            {
                pack = p;
                break;
            }
        }
        // ThumbPack is a struct, so the caller gets a copy of the pack, but the thumbs array
        // inside it is still the same array as in the table.
        return pack;
    }


    #endregion
}
