/*
 * Carries what is shown after a failed call: an error message, an icon that defaults to logo.png,
 * and an optional action described by HasAction, ActionText and the AsyncCommand to run.
 */
using AsyncAwaitBestPractices.MVVM;
using GarreTra.Mobile.Resources;
using System;

namespace GarreTra.Mobile.Helpers
{
    public class ExceptionResponse
    {
        public ExceptionResponse()
        {

        }

        public ExceptionResponse(string errorMessage, bool hasAction, string icon = "logo.png", string actionText = null, AsyncCommand command = null)
        {
            Icon = icon;
            ErrorMessage = errorMessage;
            HasAction = hasAction;
            ActionText = actionText;
            Action = command;
        }

        public string Icon { get; set; }

        public string ErrorMessage { get; set; }

        public bool HasAction { get; set; }

        public string ActionText { get; set; }

        public AsyncCommand Action { get; set; }
    }
}
