using System.IO;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// What the tutorial arena behind the menu shows: the running step, its instruction, the
    /// checklist, and the screen pixel of the step's marker (the player or point to touch).
    /// </summary>
    public static class TutorialCommands
    {
        /// <summary>tutorial: the running step (or free play), instruction, checklist and marker.</summary>
        [Command("tutorial")]
        private static void Tutorial(string argument, TextWriter output)
        {
            if (!TutorialGameManager.HasInstance || TutorialGameManager.Instance.SequenceOverseer == null)
            {
                output.WriteLine("no tutorial");
                return;
            }
            TutorialGameManager manager = TutorialGameManager.Instance;
            TutorialSequenceBase step = manager.SequenceOverseer.ActiveSequence as TutorialSequenceBase;
            output.WriteLine("step " + (step != null ? step.GetType().Name : "none") + ", tutorial_completed "
                + PlayerPrefs.GetInt(TutorialCompleted.TutorialCompleteKey, 0));
            if (manager.m_instructionBigLabel.gameObject.activeInHierarchy && manager.m_instructionBigWidget.alpha > 0f) // a step's label fades out after 3 s
                output.WriteLine("instruction: " + manager.m_instructionBigLabel.text);
            foreach (UICheckbox checkbox in manager.m_allInstructions)
            {
                if (checkbox.gameObject.activeInHierarchy)
                    output.WriteLine("  [" + (checkbox.checkMark.activeSelf ? "x" : " ") + "] " + checkbox.gameObject.GetComponentInChildren<UnityEngine.UI.Text>().text);
            }
            if (step != null && step.m_visualInstruction != null && step.m_visualInstruction.gameObject.activeInHierarchy && Camera.main != null)
            {
                Vector3 pixel = Camera.main.WorldToScreenPoint(step.m_visualInstruction.position);
                output.WriteLine("marker " + new Vector2(Mathf.Round(pixel.x), Mathf.Round(pixel.y)));
            }
        }
    }
}
