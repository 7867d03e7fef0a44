/*
 * Wraps the ClickOnce deployment API in one blocking call that checks for an update, installs it
 * and reports each stage through the caller's delegates. Any exception goes to updateError,
 * including one thrown by those delegates. updateError decides by setting Handled whether the
 * exception is swallowed or rethrown, and both members need a network-deployed application, since
 * CurrentDeployment throws otherwise.
 */
using System;
using System.ComponentModel;
using System.Deployment.Application;
using System.Threading.Tasks;

namespace ERP.Domain.Components
{
    public static class ApplicationUpdatesManager
    {
        public delegate void UpdateWillInstallEventArgs(ApplicationDeployment applicationDeployment, UpdateCheckInfo updateCheckInfo);
        public delegate void UpdateCompletedEventArgs(ApplicationDeployment applicationDeployment, UpdateCheckInfo updateCheckInfo);
        public delegate void UpdateErrorEventArgs(Exception exception, HandledEventArgs args);

        public static string DataDirectory => ApplicationDeployment.CurrentDeployment.DataDirectory;

        public static void StartUpdateProcess(UpdateWillInstallEventArgs updateWillInstall, DeploymentProgressChangedEventHandler updateProgressChanged,
                                              UpdateCompletedEventArgs updateCompleted, UpdateErrorEventArgs updateError)
        {
            try
            {
                var deployment = ApplicationDeployment.CurrentDeployment;
                var updateCheckInfo = deployment.CheckForDetailedUpdate();
                if (!updateCheckInfo.UpdateAvailable)
                {
                    return;
                }
                updateWillInstall(deployment, updateCheckInfo);
                deployment.UpdateProgressChanged += updateProgressChanged;
                var update = new TaskCompletionSource<AsyncCompletedEventArgs>();
                // UpdateAsync returns at once; the completion source turns its UpdateCompleted
                // event into a result that Task.Result blocks on, so the method returns only after
                // the install ends and a failed install is rethrown into the catch.
                deployment.UpdateCompleted += (sender, args) => update.TrySetResult(args);
                deployment.UpdateAsync();
                if (update.Task.Result.Error != null)
                {
                    throw update.Task.Result.Error;
                }
                updateCompleted(deployment, updateCheckInfo);
            }
            catch (Exception exception)
            {
                var args = new HandledEventArgs();
                updateError(exception, args);
                if (!args.Handled)
                {
                    throw;
                }
            }
        }
    }
}
