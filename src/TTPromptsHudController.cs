/*
 * Shows HUD prompts: each run start sets the run-start prompt's second line and starts its fade,
 * while the checkpoint and astronaut prompts fade only when their methods are called.
 */
namespace ObroVik
{
    using UnityEngine;

    public class TTPromptsHudController : TTBehaviour
    {
        /*Run Start Prompt*/
        public PromptHandler runStartPrompt;

        /*Checkpoint Prompt*/
        public PromptHandler checkpointPrompt;

        /*Collect Astronaut Prompt*/
        public PromptHandler collectAstronautPrompt;
        private PSDKWrapper psdk;

        public override void Awake()
        {
            base.Awake();
        }

        public override void OnRunStart()
        {
            // Forwards the base class run-start hook, so each new run replays the start prompt.
            PromptRunStart();
        }

        public void PromptRunStart()
        {
            // The text is assigned before the fade sequence begins.
            runStartPrompt.line2.text = "SURVIVE";
            runStartPrompt.StartFadeSequence();
        }

        public void PromptCheckpoint()
        {
            checkpointPrompt.StartFadeSequence();
        }

        public void PromptCollectAstronaut()
        {
            collectAstronautPrompt.StartFadeSequence();
        }
    }
}
