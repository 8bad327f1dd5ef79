/*
 * Runs an async operation and turns its failures into messages for the user. With captures the
 * operation in a Handler whose chained setters store optional callbacks, a loader and an activity
 * indicator. Execute then runs the operation and logs any failure through ErrorTracker. It sends
 * AccessDataException and other exceptions to the matching callback if one is set, else to the
 * loader's error state, else to a popup. The ShowError extensions turn an exception into a French
 * message translated to the current locale.
 */
using System;
using System.Threading.Tasks;
using ObviVik.Commons.Extensions;
using ObviVik.Controls.Extensions;
using ObviVik.Controls.ViewModels;
using HttpLibs.Exceptions;

namespace ObviVik.Controls.Errors
{
    public static class ErrorHandler
    {
        /// <summary>
        /// Nothing runs until Execute is called on the returned handler. Setting a callback again
        /// replaces the earlier one, and the sync and async overloads share one slot.
        /// </summary>
        public static IHandler With(Func<Task> function)
        {
            return new Handler(function);
        }

        /// <summary>
        /// Popup path: the text depends on the exception's error type.
        /// </summary>
        public static Task ShowError(this AccessDataException exception)
        {
            return exception.Type.AsErrorString().ShowErrorPopup();
        }

        /// <summary>
        /// Loader path: shows the same type-specific text in the loader's error state instead of a
        /// popup.
        /// </summary>
        public static void ShowError(this AccessDataException exception, LoaderComponent loader)
        {
            loader.ErrorState(exception.Type.AsErrorString());
        }

        /// <summary>
        /// These generic overloads ignore the exception's content and show a single translated
        /// retry message.
        /// </summary>
        public static Task ShowError(this Exception exception)
        {
            return "Une erreur est survenue, veuillez réessayer".TranslateFromFrToCurrentLocale().ShowErrorPopup();
        }

        public static void ShowError(this Exception exception, LoaderComponent loader)
        {
            loader.ErrorState("Une erreur est survenue, veuillez réessayer".TranslateFromFrToCurrentLocale());
        }

        /// <summary>
        /// Some error types share a message: Forbidden and UnAuthorized give the same text, and
        /// StatusCodeError, ServerError, Unknown and any unlisted value fall back to the generic
        /// retry message. The French text is the key passed to translation.
        /// </summary>
        private static string AsErrorString(this AccessDataException.ErrorType errorType)
        {
            var key = errorType switch
            {
                AccessDataException.ErrorType.NoInternetConnexion => "Aucune connexion internet disponible",
                AccessDataException.ErrorType.Timeout => "Impossible de se connecter, veuillez réessayer",
                AccessDataException.ErrorType.Forbidden => "Vous n'avez pas le droit d'accéder à cet élément",
                AccessDataException.ErrorType.InvalidAppVersion => "Votre application nécessite une mise à jour",
                AccessDataException.ErrorType.UnAuthorized => "Vous n'avez pas le droit d'accéder à cet élément",
                AccessDataException.ErrorType.NotFound => "Nous ne trouvons pas cet élément",
                AccessDataException.ErrorType.StatusCodeError => "Une erreur est survenue, veuillez réessayer",
                AccessDataException.ErrorType.ServerError => "Une erreur est survenue, veuillez réessayer",
                AccessDataException.ErrorType.Unknown => "Une erreur est survenue, veuillez réessayer",
                _ => "Une erreur est survenue, veuillez réessayer"
            };

            return key.TranslateFromFrToCurrentLocale();
        }

        /// <summary>
        /// Adapts a synchronous callback so that Execute can await both kinds the same way; the
        /// action runs at once and a completed task is returned.
        /// </summary>
        private static Func<T, Task> WrapInTask<T>(this Action<T> action) => x =>
        {
            action.Invoke(x);
            return Task.CompletedTask;
        };

        /// <summary>
        /// Holds the operation and the chosen handling options; every setter returns this same
        /// instance so that calls can be chained.
        /// </summary>
        private class Handler : IHandler
        {
            private readonly Func<Task> _function;
            private Func<AccessDataException, Task> _onAccessDataException;
            private Func<Exception, Task> _onException;
            private LoaderComponent _loader;
            private ActivityIndicatorComponent _activityIndicatorComponent;

            public Handler(Func<Task> function)
            {
                _function = function;
            }

            public IHandler HandleAccessData(Func<AccessDataException, Task> onAccessDataException)
            {
                _onAccessDataException = onAccessDataException;
                return this;
            }

            public IHandler HandleAccessData(Action<AccessDataException> onAccessDataException)
            {
                _onAccessDataException = onAccessDataException.WrapInTask();
                return this;
            }

            public IHandler Handle(Func<Exception, Task> onException)
            {
                _onException = onException;
                return this;
            }

            public IHandler Handle(Action<Exception> onException)
            {
                _onException = onException.WrapInTask();
                return this;
            }

            public IHandler WithLoader(LoaderComponent loader)
            {
                _loader = loader;
                return this;
            }

            public IHandler WithActivityIndicator(ActivityIndicatorComponent activityIndicatorComponent)
            {
                _activityIndicatorComponent = activityIndicatorComponent;
                return this;
            }

            /// <summary>
            /// The AccessDataException catch comes first, so those failures are logged at warning
            /// level and get type-specific messages; any other exception is logged as an error.
            /// Exceptions thrown by the callbacks or by ShowError inside a catch are not caught
            /// here and reach the caller.
            /// </summary>
            public async Task Execute()
            {
                try
                {
                    // Without an indicator the operation is awaited directly; otherwise it runs
                    // through the indicator component.
                    if (_activityIndicatorComponent == null)
                    {
                        await _function();
                    }
                    else
                    {
                        await _activityIndicatorComponent.ExecuteWithIndicator(_function);
                    }
                }
                catch (AccessDataException ex)
                {
                    ErrorTracker.Warning(ex);
                    // Only one outcome runs, in this order: custom callback, then loader, then
                    // popup.
                    if (_onAccessDataException != null)
                    {
                        await _onAccessDataException(ex);
                    }
                    else if (_loader != null)
                    {
                        ex.ShowError(_loader);
                    }
                    else
                    {
                        await ex.ShowError();
                    }
                }
                catch (Exception ex)
                {
                    ErrorTracker.Error(ex);
                    if (_onException != null)
                    {
                        await _onException(ex);
                    }
                    else if (_loader != null)
                    {
                        ex.ShowError(_loader);
                    }
                    else
                    {
                        await ex.ShowError();
                    }
                }
            }
        }

        /// <summary>
        /// Chained configuration returned by With; Execute is the only member that runs the
        /// operation.
        /// </summary>
        public interface IHandler
        {
            IHandler HandleAccessData(Func<AccessDataException, Task> onAccessDataException);
            IHandler HandleAccessData(Action<AccessDataException> onAccessDataException);
            IHandler Handle(Func<Exception, Task> onException);
            IHandler Handle(Action<Exception> onException);

            IHandler WithLoader(LoaderComponent loader);

            IHandler WithActivityIndicator(ActivityIndicatorComponent activityIndicatorComponent);

            Task Execute();
        }
    }
}
