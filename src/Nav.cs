/*
 * A singleton that tracks the current app section, keeps a history of the previous ten and
 * switches sections by loading Unity scenes or opening games through Game.Open. OpenSection always
 * records the change first, pushing the old section onto the front of the history, and then starts
 * the matching scene or game. Two nested runnables supply the games, and each one's Run loads a
 * scene.
 */
using TeldeTix;
using UnityEngine;

    public class Nav
    {
        private Nav()
        {
            // Field initializers run before this body, so historySize is already 10 when the array
            // is sized; every slot starts as Unknown.
            currentSection = Section.Unknown;

            sectionHistory = new Section[historySize];

            for (int i = 0; i < historySize; ++i)
                sectionHistory[i] = Section.Unknown;
        }

        public static readonly Nav instance = new Nav();

        public enum Section
        {
            Unknown,
            Connect,
            ChooseUser,
            Coach,
            MainMenu,
            MultiSessionReview,
            GraphTraining,
            EmotionDetection,
            SingleLevelCoach,
            Count
        }

        public Section GetCurrentSection()
        {
            return currentSection;
        }

        public void SetCurrentSection(Section theSection)
        {
            Debug.Log("Changing section from " + currentSection + " to " + theSection);
            // The outgoing section is pushed even if it equals the new one, so repeated calls fill
            // the history with duplicates.
            AddToHistory(currentSection);
            currentSection = theSection;
        }

        void AddToHistory(Section theSection)
        {
            // Copying from the back means no entry is overwritten before it is copied; the oldest
            // entry at index 9 is dropped.
            for (int i = (historySize - 1); i > 0; --i)
                sectionHistory[i] = sectionHistory[i - 1];

            sectionHistory[0] = theSection;
        }

        public Section GetLastSection()
        {
            return sectionHistory[0];
        }

        public void OpenLastSection()
        {
            // OpenSection pushes the current section, so two calls toggle. From MainMenu with
            // Connect at index 0, the first call opens Connect and puts MainMenu at index 0, and
            // the next call returns to MainMenu.
            OpenSection(sectionHistory[0]);
        }

        public void OpenSection(Section theSection)
        {
            SetCurrentSection(theSection);

            // ChooseUser, MultiSessionReview and MainMenu all load the same scene and differ only
            // in the recorded section. Unknown and Count load nothing, yet they still become
            // current.
            switch (theSection)
            {
                case Section.Connect:
                    Application.LoadLevel("Connect");
                    break;
                case Section.ChooseUser:
                    Application.LoadLevel("MainMenu");
                    break;
                case Section.Coach:
                    Game.Open(new Game.Parameters<Game.IRunnable> { Data = new CoachGame() });
                    break;
                case Section.MultiSessionReview:
                    Application.LoadLevel("MainMenu");
                    break;
                case Section.MainMenu:
                    Application.LoadLevel("MainMenu");
                    break;
                case Section.GraphTraining:
                    Game.Open(new Game.Parameters<Game.IRunnable> {
                        Data = new GraphTraining(),
                        MicrophoneAudioPromptDisabled = true,
                        TwoPersonModeSupported = true
                    });
                    break;
                case Section.EmotionDetection:
                    Application.LoadLevel("Emotion");
                    break;
                case Section.SingleLevelCoach:
                    Application.LoadLevel("SingleLevelCoach");
                    break;
                default:
                    break;
            }
        }

        struct CoachGame : Game.IRunnable
        {
            public bool CanRun { get { return true; } }

            public void Run()
            {
                Application.LoadLevel(TeldeTix.Project.Config.Current.CoachScene);
            }

            public override string ToString()
            {
                return "Coach";
            }
        }

        struct GraphTraining : Game.IRunnable
        {
            public bool CanRun { get { return true; } }

            public void Run()
            {
                Application.LoadLevel("GraphTraining");
            }

            public override string ToString()
            {
                return "GraphTraining";
            }
        }

        private Section currentSection;
        private Section[] sectionHistory;

        private int historySize = 10;
    }
