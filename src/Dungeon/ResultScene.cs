/*
 * Shows the outcome of a dungeon run: three star images, a message chosen by comparing new stars
 * with previous stars, and monster and treasure counts with percentages. The run's numbers arrive
 * through the static SetStars, which must be called before the scene starts because Start reads
 * them only once. ButtonDone pops back to the previous scene, and ShutdownHandler zeros the star
 * counts and stops the theme.
 */
using UnityEngine;
using UnityEngine.UI;
using FunSound;
using QuareVia;

namespace Dungeon
{
    public class ResultScene : MonoBehaviour
    {
        /// <summary>
        /// Run results handed in by value through SetStars.
        /// </summary>
        public struct Details
        {
            public int prevStars { get; set; }
            public int newStars { get; set; }
            public int totalMonsters { get; set; }
            public int defeatedMonsters { get; set; }
            public int totalTreasure { get; set; }
            public int foundTreasure { get; set; }
        }

        [Header("UI")]

        [SerializeField]
        private SceneModel m_sceneModel;

        [SerializeField]
        private Text m_playerName;

        [SerializeField]
        private Image m_starOne;

        [SerializeField]
        private Image m_starTwo;

        [SerializeField]
        private Image m_starThree;

        [SerializeField]
        private Text m_description;

        [SerializeField]
        private Text m_monsterCount;

        [SerializeField]
        private Text m_monsterPercent;

        [SerializeField]
        private Text m_treasureCount;

        [SerializeField]
        private Text m_treasurePercent;

        [Header("Sprites")]

        [SerializeField]
        private Sprite m_starOff;

        [SerializeField]
        private Sprite m_starOn;

        [TextArea(1, 3)]
        [SerializeField]
        [Header("Text")]
        private string m_starSameText;

        [TextArea(1, 3)]
        [SerializeField]
        private string m_starOneText;

        [TextArea(1, 3)]
        [SerializeField]
        private string m_starTwoText;

        [TextArea(1, 3)]
        [SerializeField]
        private string m_starThreeText;

        [TextArea(1, 3)]
        [SerializeField]
        private string m_starMaxText;

        [Header("Audio")]

        [SerializeField]
        private SoundClip m_themeSound;

        /// <summary>
        /// Static so the results can be stored before this scene's object exists.
        /// </summary>
        private static Details s_details;

        
        private void Awake()
        {
            m_sceneModel.Initialize(ShutdownHandler);
        }

        private void Start()
        {
            PlayerSave playerSave = Master.instance.GetPlayerSave();
            if (playerSave != null)
            {
                m_playerName.text = playerSave.playerName;
            }
            else
            {
                Debug.LogError("Result player save missing");
                m_playerName.text = string.Empty;
            }

            // Stars light in order, so a newStars of 2 turns on the first two and leaves the third
            // off.
            m_starOne.sprite = (s_details.newStars > 0) ? m_starOn : m_starOff;
            m_starTwo.sprite = (s_details.newStars > 1) ? m_starOn : m_starOff;
            m_starThree.sprite = (s_details.newStars > 2) ? m_starOn : m_starOff;            
            
            // Text choice runs in this order. With 3 or more previous stars the max text is shown.
            // Otherwise no gain shows the same text. A gain picks by newStars: 1, 2, or three-star
            // text for anything higher. For example, going from 1 to 2 stars shows the two-star
            // text.
            if (s_details.prevStars >= 3)
            {
                m_description.text = m_starMaxText;
            }
            else
            {
                if (s_details.newStars <= s_details.prevStars)
                {
                    m_description.text = m_starSameText;
                }
                else
                {
                    if (s_details.newStars == 1)
                    {
                        m_description.text = m_starOneText;
                    }
                    else if (s_details.newStars == 2)
                    {
                        m_description.text = m_starTwoText;
                    }
                    else
                    {
                        m_description.text = m_starThreeText;
                    }
                }
            }

            // The guard avoids dividing by zero and shows dashes instead. The integer math
            // truncates, so 2 of 3 shows 66%.
            if (s_details.totalMonsters > 0)
            {
                m_monsterCount.text = s_details.defeatedMonsters + "/" + s_details.totalMonsters;
                m_monsterPercent.text = (s_details.defeatedMonsters * 100 / s_details.totalMonsters) + "%";
            }
            else
            {
                m_monsterCount.text = "---";
                m_monsterPercent.text = "---";
            }

            if (s_details.totalTreasure > 0)
            {
                m_treasureCount.text = s_details.foundTreasure + "/" + s_details.totalTreasure;
                m_treasurePercent.text = (s_details.foundTreasure * 100 / s_details.totalTreasure) + "%";
            }
            else
            {
                m_treasureCount.text = "---";
                m_treasurePercent.text = "---";
            }

            Master.instance.PlayTheme(m_themeSound);
        }

        void Update()
        {

        }


        /// <summary>
        /// Copies the struct into the static field; a later change to the caller's variable does
        /// not reach this scene.
        /// </summary>
        public static void SetStars(ref Details details)
        {
            s_details = details;
        }

        public void ButtonDone()
        {
            InterfaceStack.PopScene();
        }

        private void ShutdownHandler(InterfaceStack.StackMode mode, string nextScene)
        {
            // Only the star counts are reset; the monster and treasure numbers remain until the
            // next SetStars.
            s_details.prevStars = s_details.newStars = 0;
            Master.instance.StopTheme();
        }
    }
}
