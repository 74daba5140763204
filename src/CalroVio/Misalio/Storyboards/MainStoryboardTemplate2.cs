/*
 * Runs an app's screen-to-screen navigation as an asynchronous state machine: the transitions are
 * fixed here, and a subclass supplies the screens. An entry point stores a first step with
 * Continue, and then Run keeps invoking whatever step is held in stateRunner. Each step calls an
 * abstract hook with a fresh state object and awaits the outcome that the hook's side reports
 * through that object's CompleteWith methods. The outcome's Match then stores the next step. One
 * cancellation source in cts is replaced on each start and cleared by Stop. Because every step
 * hands over to another, cancelling that source or an exception is the only way the loop ends.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

namespace Misalio.Storyboards
{
    /// <summary>
    /// A subclass overrides every abstract hook. Each override receives a state object and must,
    /// either during the call or later, call one of that state's CompleteWith methods; until it
    /// does, the run waits there. Continue and Stop are protected, so the subclass can also
    /// redirect the next step or end the run; the runner methods themselves are private.
    /// </summary>
    internal abstract class MainStoryboardTemplate2
    {
        /// <summary>
        /// Stores a new cancellation source in the given field and cancels the one it replaces, so
        /// a Run loop still watching the old token is told to stop. Given tokens, the new source is
        /// linked to them and is cancelled when any of them is; given none, it can only be
        /// cancelled directly. Example: calling RunFromStart twice gives the second call a fresh
        /// linked source and cancels the first call's source, which ends the first call's loop.
        /// </summary>
        static CancellationTokenSource NewCts(ref CancellationTokenSource? cts, params CancellationToken[] tokens)
        {
            // Linking means that cancelling the caller's token also cancels this source's token,
            // which Run passes to each step and each step passes to GetResult.
            var nextCts = (tokens.Length == 0)
                ? new CancellationTokenSource()
                : CancellationTokenSource.CreateLinkedTokenSource(tokens);

            // Interlocked.Exchange returns each previous source to exactly one caller, so two
            // overlapping calls never cancel or dispose the same instance twice, and no stored
            // source is dropped without being cancelled.
            var prevCts = Interlocked.Exchange(ref cts, nextCts);
            // The previous source is null on the first start, and after Stop has cleared the
            // field.
            if (prevCts != null)
            {
                // Cancel must come before Dispose. Cancelling runs the callbacks that GetResult
                // registered on the old token, which fails the pending wait and lets the old loop
                // exit. Calling Cancel on an already disposed source would throw
                // ObjectDisposedException instead.
                prevCts.Cancel();
                prevCts.Dispose();
            }

            // The same instance stays in the field, so the next NewCts or DeleteCts can still
            // cancel it; the caller only needs its Token.
            return nextCts;
        }

        /// <summary>
        /// Clears the field and cancels the source it held, which ends any Run loop using that
        /// token without starting another. When the field is already null this does nothing.
        /// </summary>
        static void DeleteCts(ref CancellationTokenSource? cts)
        {
            // Exchanging with null guarantees that only this call cancels and disposes the source
            // it takes out, even if NewCts runs at the same time.
            var prevCts = Interlocked.Exchange(ref cts, null);
            if (prevCts != null)
            {
                prevCts.Cancel();
                prevCts.Dispose();
            }
        }

        /// <summary>
        /// Holds the source whose token the current Run loop watches. This class changes it only
        /// through NewCts and DeleteCts. It stays set after Run returns, until the next start or
        /// Stop replaces or clears it.
        /// </summary>
        protected CancellationTokenSource? cts;
        /// <summary>
        /// Holds the next step to execute: a closure over a runner method, its newly created state
        /// object and any captured arguments. Continue overwrites it and Run reads it before each
        /// pass, so the last value stored is what runs next. It is null until the first Continue,
        /// which is why both entry points call Continue before awaiting Run.
        /// </summary>
        Func<CancellationToken, Task>? stateRunner;

        /// <summary>
        /// Starts the flow at the notification-parsing step; the dictionary reaches the
        /// ParseNotification hook unchanged. The returned task completes normally once the run is
        /// cancelled, whether through the external token, Stop or a later start. It faults if a
        /// hook or a routing callback throws.
        /// </summary>
        public async Task RunFromPushNotification(IDictionary<string, string> arg0, CancellationToken externalToken)
        {
            // The source is replaced before the first step is stored, so a run already in progress
            // is cancelled before stateRunner is overwritten for the new run.
            var token = NewCts(ref cts, externalToken).Token;

            // The dictionary is captured in the step closure and passed to the hook only when Run
            // executes this step, not here.
            Continue(ParseNotificationStateRunner, new ParseNotificationState(),
                arg0);
            // Awaiting Run keeps this method's task pending for the whole navigation session, not
            // just the first screen.
            await Run(token);
        }

        /// <summary>
        /// Starts the flow at the first-start check with no input. Cancellation, replacement of an
        /// earlier run and completion of the returned task work exactly as in
        /// RunFromPushNotification.
        /// </summary>
        public async Task RunFromStart(CancellationToken externalToken)
        {
            var token = NewCts(ref cts, externalToken).Token;

            Continue(IsFirstStartStateRunner, new IsFirstStartState());
            await Run(token);
        }

        /// <summary>
        /// Executes steps one after another, all on the same token. Each await covers one screen:
        /// the step calls its hook, waits for that state's outcome and stores the next step, then
        /// the loop reads stateRunner again. Every routing branch stores a successor, so the loop
        /// ends only when the token is cancelled or a step throws.
        /// </summary>
        async Task Run(CancellationToken token)
        {
            // A cancelled wait arrives as TaskCanceledException from GetResult. That type derives
            // from OperationCanceledException, so it is swallowed, and cancellation ends the entry
            // point's task successfully rather than as cancelled.
            try
            {
                // The check runs between steps. If a state was completed before cancellation
                // reached it, that step still stores its successor, and the loop stops here before
                // running it.
                while (!token.IsCancellationRequested)
                    await stateRunner!(token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
                // Any other exception, such as one thrown by a hook or a Match callback, is
                // rethrown with its original stack and faults the task returned by the entry
                // point.
                throw;
            }
        }

        /// <summary>
        /// Lets a subclass end the current run, including from inside a hook while Run is waiting
        /// on that hook's state. The loop then exits without an error, and cts stays null until the
        /// next start.
        /// </summary>
        protected void Stop()
        {
            DeleteCts(ref cts);
        }

        /// <summary>
        /// Stores the next step without running it; Run picks it up on its next pass. The overloads
        /// differ only in how many extra arguments the closure captures, from zero to three. C#
        /// chooses the overload from the runner method group and the arguments given.
        /// </summary>
        protected void Continue<TState>(Func<CancellationToken, TState, Task> nextRunner, TState state)
        {
            // The state object is captured here and handed to the runner when the step runs, so
            // the hook and the await in that runner see the same completion source.
            stateRunner = (token) => nextRunner(token, state);
        }

        /// <summary>
        /// Used for steps that take one input, such as a Session for IsUserCompleted, a
        /// NotificationParams for SearchTab or the dictionary for ParseNotification. Overload
        /// resolution on the runner method group picks the runner whose extra parameter matches
        /// that input's type.
        /// </summary>
        protected void Continue<TState, T1>(Func<CancellationToken, TState, T1, Task> nextRunner, TState state, T1 arg1)
        {
            stateRunner = (token) => nextRunner(token, state, arg1);
        }

        /// <summary>
        /// Used by the Facebook and Google sign-in steps to pass a Session together with a provider
        /// profile. The profile's type decides which three-parameter IsUserCompleted runner the
        /// method group resolves to.
        /// </summary>
        protected void Continue<TState, T1, T2>(Func<CancellationToken, TState, T1, T2, Task> nextRunner, TState state, T1 arg1, T2 arg2)
        {
            stateRunner = (token) => nextRunner(token, state, arg1, arg2);
        }

        /// <summary>
        /// The widest form. The three arguments are captured as parameters of this call, so
        /// reassigning the caller's variables later does not change the stored step.
        /// </summary>
        protected void Continue<TState, T1, T2, T3>(Func<CancellationToken, TState, T1, T2, T3, Task> nextRunner, TState state, T1 arg1, T2 arg2, T3 arg3)
        {
            stateRunner = (token) => nextRunner(token, state, arg1, arg2, arg3);
        }

        /// <summary>
        /// Base for every per-screen state. It wraps a TaskCompletionSource that a CompleteWith
        /// method in the derived class fills at most once. A completion source cannot be reset, so
        /// runners create a new state object for every transition instead of reusing an old one,
        /// whose task would return the earlier outcome immediately.
        /// </summary>
        internal class State<T>
        {
            /// <summary>
            /// Protected so that derived states can set outcomes. Every CompleteWith uses
            /// TrySetResult, so after the first outcome any later call returns silently. The source
            /// is created with default options, so code awaiting the task may continue
            /// synchronously inside the CompleteWith call that finishes it.
            /// </summary>
            protected TaskCompletionSource<T> completion = new ();

            /// <summary>
            /// Awaits the outcome while honouring the token. The registration turns a cancellation
            /// into a cancelled task, which the await rethrows as TaskCanceledException. If the
            /// token is already cancelled when registering, the callback runs at once. If an
            /// outcome was set first, TrySetCanceled fails and the stored outcome is returned
            /// instead. The using block removes the registration once the await finishes, so a
            /// later cancellation does not touch a finished state.
            /// </summary>
            public async Task<T> GetResult(CancellationToken token)
            {
                using (token.Register(() => 
                    completion.TrySetCanceled()))
                    return await completion.Task;
            }

            /// <summary>
            /// Returns the raw task without a cancellation hook. Awaiting it waits until a
            /// CompleteWith call is made, whatever happens to the run's token. The runners shown
            /// use the token overload.
            /// </summary>
            public Task<T> GetResult()
            {
                return completion.Task;
            }
        }

        /// <summary>
        /// Each hook is called synchronously by its runner just before the runner awaits the state.
        /// The override may complete the state during the call, in which case the await returns at
        /// once, or at any later time. If it never does, the run stays on this step until
        /// cancelled.
        /// </summary>
        protected abstract void AppleSignIn(AppleSignInState state);
        /// <summary>
        /// Reached from Login's Apple outcome. Cancel returns to Login with a fresh LoginState.
        /// Continue carries the Session into the one-argument IsUserCompleted step, the same step
        /// that LoginSuccess reaches.
        /// </summary>
        private async Task AppleSignInStateRunner(CancellationToken token, AppleSignInState state)
        {
            AppleSignIn(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(LoginStateRunner, new LoginState());
                },
                (it1) =>
                {
                    Continue(IsUserCompletedStateRunner, new IsUserCompletedState(), it1);
                });
        }

        /// <summary>
        /// Has two outcomes: a cancel with no data, or a continue that carries a Session. It is
        /// shared by the AppleSignIn and AppleSignIn2 steps, which differ only in where each
        /// outcome leads.
        /// </summary>
        internal class AppleSignInState : State<AppleSignInState.Result>
        {
            /// <summary>
            /// A call made after another CompleteWith, or after cancellation has already reached
            /// this state, leaves the first outcome in place.
            /// </summary>
            public void CompleteWithCancel()
            {
                 completion.TrySetResult(new Result.Cancel());
            }

            public void CompleteWithContinue(Session arg0)
            {
                 completion.TrySetResult(new Result.Continue(arg0));
            }

            /// <summary>
            /// Defines a closed set of outcomes. Each nested case overrides Match to call only the
            /// callback in its own position and ignore the rest. Runners route by passing one
            /// lambda per case in the declared order. The same pattern is used by every Result type
            /// in this class.
            /// </summary>
            internal abstract class Result
            {

                public abstract void Match (Action cancel, Action<Session> @continue);

                internal class Cancel : Result
                {

                    public Cancel()
                    {
                    }

                    public override void Match(Action cancel, Action<Session> @continue)
                    {
                        cancel();
                    } 
                }

                internal class Continue : Result
                {

                    /// <summary>
                    /// Holds the Session from CompleteWithContinue until Match passes it to the
                    /// second callback.
                    /// </summary>
                    private Session result0;
                    
                    public Continue(Session arg0)
                    {
                        result0 = arg0;
                    }

                    public override void Match(Action cancel, Action<Session> @continue)
                    {
                        @continue(result0);
                    } 
                }
            }
        }

        /// <summary>
        /// The hook for the Apple sign-in step of the profile-side branch, started from Login2. It
        /// receives the same AppleSignInState type as AppleSignIn.
        /// </summary>
        protected abstract void AppleSignIn2(AppleSignInState state);
        /// <summary>
        /// Counterpart of the step above, reached from Login2. Cancel goes back to Login2, and a
        /// Session goes to IsUserCompleted2, so the user stays in the branch that ends at the
        /// profile tab rather than at checkout.
        /// </summary>
        private async Task AppleSignIn2StateRunner(CancellationToken token, AppleSignInState state)
        {
            AppleSignIn2(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(Login2StateRunner, new LoginState());
                },
                (it1) =>
                {
                    Continue(IsUserCompleted2StateRunner, new IsUserCompletedState(), it1);
                });
        }

        /// <summary>
        /// The hook for the page opened after a bad review is reported from the transaction
        /// history.
        /// </summary>
        protected abstract void BadReviewWebContacts(BadReviewWebContactsState state);
        /// <summary>
        /// Entered from WebTransactionsHistory's ReviewBad. Its single outcome returns to the
        /// transaction history with a new state, so that page is shown again.
        /// </summary>
        private async Task BadReviewWebContactsStateRunner(CancellationToken token, BadReviewWebContactsState state)
        {
            BadReviewWebContacts(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(WebTransactionsHistoryStateRunner, new WebTransactionsHistoryState());
                });
        }

        /// <summary>
        /// A single-outcome state: Close carries no data, so any call to CompleteWithClose leads to
        /// the same place.
        /// </summary>
        internal class BadReviewWebContactsState : State<BadReviewWebContactsState.Result>
        {
            public void CompleteWithClose()
            {
                 completion.TrySetResult(new Result.Close());
            }

            internal abstract class Result
            {

                public abstract void Match (Action close);

                internal class Close : Result
                {

                    public Close()
                    {
                    }

                    public override void Match(Action close)
                    {
                        close();
                    } 
                }
            }
        }

        /// <summary>
        /// The hook for the camera screen, the tab the flow reaches after the first-start check.
        /// </summary>
        protected abstract void CameraTab(CameraTabState state);
        /// <summary>
        /// Handles tab switches from the camera screen. Example: the hook calls
        /// CompleteWithOpenHome, which yields Result.OpenHome. Its Match invokes the second lambda,
        /// so HomePageStateRunner runs next with a new HomePageState.
        /// </summary>
        private async Task CameraTabStateRunner(CancellationToken token, CameraTabState state)
        {
            CameraTab(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(CartTabStateRunner, new CartTabState());
                },
                () =>
                {
                    Continue(HomePageStateRunner, new HomePageState());
                },
                () =>
                {
                    Continue(ProfileTabStateRunner, new ProfileTabState());
                },
                () =>
                {
                    Continue(SearchTabStateRunner, new SearchTabState());
                });
        }

        /// <summary>
        /// The camera tab state. The flow reaches it from IsFirstStart's No, from FirstTutorial's
        /// close, and from the cart, profile and search tabs.
        /// </summary>
        internal class CameraTabState : State<CameraTabState.Result>
        {
            public void CompleteWithOpenCart()
            {
                 completion.TrySetResult(new Result.OpenCart());
            }

            public void CompleteWithOpenHome()
            {
                 completion.TrySetResult(new Result.OpenHome());
            }

            public void CompleteWithOpenProfile()
            {
                 completion.TrySetResult(new Result.OpenProfile());
            }

            public void CompleteWithOpenSearch()
            {
                 completion.TrySetResult(new Result.OpenSearch());
            }

            internal abstract class Result
            {

                /// <summary>
                /// Parameter order here decides which lambda in CameraTabStateRunner each case
                /// triggers. Reordering these parameters without reordering the runner's lambdas
                /// would send the user to a different step.
                /// </summary>
                public abstract void Match (Action opencart, Action openhome, Action openprofile, Action opensearch);

                internal class OpenCart : Result
                {

                    public OpenCart()
                    {
                    }

                    public override void Match(Action opencart, Action openhome, Action openprofile, Action opensearch)
                    {
                        opencart();
                    } 
                }

                internal class OpenHome : Result
                {

                    public OpenHome()
                    {
                    }

                    public override void Match(Action opencart, Action openhome, Action openprofile, Action opensearch)
                    {
                        openhome();
                    } 
                }

                internal class OpenProfile : Result
                {

                    public OpenProfile()
                    {
                    }

                    public override void Match(Action opencart, Action openhome, Action openprofile, Action opensearch)
                    {
                        openprofile();
                    } 
                }

                internal class OpenSearch : Result
                {

                    public OpenSearch()
                    {
                    }

                    public override void Match(Action opencart, Action openhome, Action openprofile, Action opensearch)
                    {
                        opensearch();
                    } 
                }
            }
        }

        /// <summary>
        /// The hook for the cart screen. Its outcomes lead back to other tabs or into the login
        /// check before checkout.
        /// </summary>
        protected abstract void CartTab(CartTabState state);
        /// <summary>
        /// Opening checkout from the cart does not go to a checkout screen directly; it goes to
        /// IsLoggedIn first. Worked path: OpenCheckout leads to IsLoggedIn; No leads to Login;
        /// Yes(session) leads to IsUserCompleted(session); Yes(params) leads to SaveCheckoutParams
        /// and then CheckoutStep1.
        /// </summary>
        private async Task CartTabStateRunner(CancellationToken token, CartTabState state)
        {
            CartTab(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    // The camera tab gets a new state here as well. The earlier camera state was
                    // already completed, so reusing it would return its old outcome at once.
                    Continue(CameraTabStateRunner, new CameraTabState());
                },
                () =>
                {
                    Continue(IsLoggedInStateRunner, new IsLoggedInState());
                },
                () =>
                {
                    // The condition info step closes back to the cart tab, so this outcome behaves
                    // like a modal over the cart.
                    Continue(ConditionInfoStateRunner, new ConditionInfoState());
                },
                () =>
                {
                    Continue(ProfileTabStateRunner, new ProfileTabState());
                },
                () =>
                {
                    Continue(SearchTabStateRunner, new SearchTabState());
                });
        }

        /// <summary>
        /// The cart tab state. The flow reaches it from the camera, search and home tabs, from the
        /// profile tab, from Login's Close, from CheckoutStep1's Back and from ConditionInfo.
        /// </summary>
        internal class CartTabState : State<CartTabState.Result>
        {
            public void CompleteWithOpenCamera()
            {
                 completion.TrySetResult(new Result.OpenCamera());
            }

            public void CompleteWithOpenCheckout()
            {
                 completion.TrySetResult(new Result.OpenCheckout());
            }

            public void CompleteWithOpenConditionInfo()
            {
                 completion.TrySetResult(new Result.OpenConditionInfo());
            }

            public void CompleteWithOpenProfile()
            {
                 completion.TrySetResult(new Result.OpenProfile());
            }

            public void CompleteWithOpenSearch()
            {
                 completion.TrySetResult(new Result.OpenSearch());
            }

            internal abstract class Result
            {

                /// <summary>
                /// Five callbacks in a fixed order, all without arguments. OpenCheckout is second,
                /// matching the IsLoggedIn lambda in CartTabStateRunner.
                /// </summary>
                public abstract void Match (Action opencamera, Action opencheckout, Action openconditioninfo, Action openprofile, Action opensearch);

                internal class OpenCamera : Result
                {

                    public OpenCamera()
                    {
                    }

                    public override void Match(Action opencamera, Action opencheckout, Action openconditioninfo, Action openprofile, Action opensearch)
                    {
                        opencamera();
                    } 
                }

                internal class OpenCheckout : Result
                {

                    public OpenCheckout()
                    {
                    }

                    public override void Match(Action opencamera, Action opencheckout, Action openconditioninfo, Action openprofile, Action opensearch)
                    {
                        opencheckout();
                    } 
                }

                internal class OpenConditionInfo : Result
                {

                    public OpenConditionInfo()
                    {
                    }

                    public override void Match(Action opencamera, Action opencheckout, Action openconditioninfo, Action openprofile, Action opensearch)
                    {
                        openconditioninfo();
                    } 
                }

                internal class OpenProfile : Result
                {

                    public OpenProfile()
                    {
                    }

                    public override void Match(Action opencamera, Action opencheckout, Action openconditioninfo, Action openprofile, Action opensearch)
                    {
                        openprofile();
                    } 
                }

                internal class OpenSearch : Result
                {

                    public OpenSearch()
                    {
                    }

                    public override void Match(Action opencamera, Action opencheckout, Action openconditioninfo, Action openprofile, Action opensearch)
                    {
                        opensearch();
                    } 
                }
            }
        }

        /// <summary>
        /// The Session-less checkout hook. It is a separate abstract method from the two-argument
        /// overload, so a subclass implements both.
        /// </summary>
        protected abstract void Checkout(CheckoutState state);
        /// <summary>
        /// The checkout step without a Session, entered from CheckoutStep2's Next and after the
        /// PayPal web page closes. Back returns to CheckoutStep2 and ChangePaypal opens that web
        /// page. The order-details and terms outcomes carry a Session out and come back through the
        /// Session overload. OpenThankYou leads to saving its parameters.
        /// </summary>
        private async Task CheckoutStateRunner(CancellationToken token, CheckoutState state)
        {
            Checkout(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    // Going back from checkout lands on step two, not step one, so the three steps
                    // can be walked backwards one at a time.
                    Continue(CheckoutStep2StateRunner, new CheckoutStep2State());
                },
                () =>
                {
                    Continue(WebChangePaypalStateRunner, new WebChangePaypalState());
                },
                (it1) =>
                {
                    Continue(OrderDetailsStateRunner, new OrderDetailsState(), it1);
                },
                (it1) =>
                {
                    Continue(WebCheckoutTermsStateRunner, new WebCheckoutTermsState(), it1);
                },
                (it1) =>
                {
                    // The ThankYouParams from the outcome are captured here and passed to the
                    // SaveThankYouParams hook when that step runs.
                    Continue(SaveThankYouParamsStateRunner, new SaveThankYouParamsState(), it1);
                });
        }

        /// <summary>
        /// The Session-carrying checkout hook. It is called only when returning from order details
        /// or the checkout terms page with a Session.
        /// </summary>
        protected abstract void Checkout(CheckoutState state, Session arg0);
        /// <summary>
        /// Entered when order details or the terms page close with a Session. It calls the
        /// two-argument hook but routes exactly like the Session-less overload. A later Back or
        /// ChangePaypal therefore drops the Session, and the following Checkout entry uses the
        /// one-argument form.
        /// </summary>
        private async Task CheckoutStateRunner(CancellationToken token, CheckoutState state, Session arg0)
        {
            Checkout(state, arg0);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(CheckoutStep2StateRunner, new CheckoutStep2State());
                },
                () =>
                {
                    Continue(WebChangePaypalStateRunner, new WebChangePaypalState());
                },
                (it1) =>
                {
                    Continue(OrderDetailsStateRunner, new OrderDetailsState(), it1);
                },
                (it1) =>
                {
                    Continue(WebCheckoutTermsStateRunner, new WebCheckoutTermsState(), it1);
                },
                (it1) =>
                {
                    Continue(SaveThankYouParamsStateRunner, new SaveThankYouParamsState(), it1);
                });
        }

        /// <summary>
        /// Has five outcomes. The two Session cases let the detail and terms pages receive a
        /// Session, and those pages must supply one again when they close.
        /// </summary>
        internal class CheckoutState : State<CheckoutState.Result>
        {
            public void CompleteWithBack()
            {
                 completion.TrySetResult(new Result.Back());
            }

            public void CompleteWithChangePaypal()
            {
                 completion.TrySetResult(new Result.ChangePaypal());
            }

            public void CompleteWithOpenOrderDetails(Session arg0)
            {
                 completion.TrySetResult(new Result.OpenOrderDetails(arg0));
            }

            public void CompleteWithOpenTerms(Session arg0)
            {
                 completion.TrySetResult(new Result.OpenTerms(arg0));
            }

            public void CompleteWithOpenThankYou(ThankYouParams arg0)
            {
                 completion.TrySetResult(new Result.OpenThankYou(arg0));
            }

            internal abstract class Result
            {

                /// <summary>
                /// Order matters here: the Session callbacks are third and fourth and the
                /// ThankYouParams callback is last. This matches the lambda order in both Checkout
                /// runners.
                /// </summary>
                public abstract void Match (Action back, Action changepaypal, Action<Session> openorderdetails, Action<Session> openterms, Action<ThankYouParams> openthankyou);

                internal class Back : Result
                {

                    public Back()
                    {
                    }

                    public override void Match(Action back, Action changepaypal, Action<Session> openorderdetails, Action<Session> openterms, Action<ThankYouParams> openthankyou)
                    {
                        back();
                    } 
                }

                internal class ChangePaypal : Result
                {

                    public ChangePaypal()
                    {
                    }

                    public override void Match(Action back, Action changepaypal, Action<Session> openorderdetails, Action<Session> openterms, Action<ThankYouParams> openthankyou)
                    {
                        changepaypal();
                    } 
                }

                internal class OpenOrderDetails : Result
                {

                    private Session result0;
                    
                    public OpenOrderDetails(Session arg0)
                    {
                        result0 = arg0;
                    }

                    public override void Match(Action back, Action changepaypal, Action<Session> openorderdetails, Action<Session> openterms, Action<ThankYouParams> openthankyou)
                    {
                        openorderdetails(result0);
                    } 
                }

                internal class OpenTerms : Result
                {

                    private Session result0;
                    
                    public OpenTerms(Session arg0)
                    {
                        result0 = arg0;
                    }

                    public override void Match(Action back, Action changepaypal, Action<Session> openorderdetails, Action<Session> openterms, Action<ThankYouParams> openthankyou)
                    {
                        openterms(result0);
                    } 
                }

                internal class OpenThankYou : Result
                {

                    private ThankYouParams result0;
                    
                    public OpenThankYou(ThankYouParams arg0)
                    {
                        result0 = arg0;
                    }

                    public override void Match(Action back, Action changepaypal, Action<Session> openorderdetails, Action<Session> openterms, Action<ThankYouParams> openthankyou)
                    {
                        openthankyou(result0);
                    } 
                }
            }
        }

        /// <summary>
        /// The hook for the first checkout step, shown after checkout parameters are saved or when
        /// step two goes back.
        /// </summary>
        protected abstract void CheckoutStep1(CheckoutStep1State state);
        /// <summary>
        /// Back leaves checkout for the cart tab, and Next moves on to step two. Step one is also
        /// the destination of SaveCheckoutParams, so it is where checkout begins.
        /// </summary>
        private async Task CheckoutStep1StateRunner(CancellationToken token, CheckoutStep1State state)
        {
            CheckoutStep1(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(CartTabStateRunner, new CartTabState());
                },
                () =>
                {
                    Continue(CheckoutStep2StateRunner, new CheckoutStep2State());
                });
        }

        internal class CheckoutStep1State : State<CheckoutStep1State.Result>
        {
            public void CompleteWithBack()
            {
                 completion.TrySetResult(new Result.Back());
            }

            public void CompleteWithNext()
            {
                 completion.TrySetResult(new Result.Next());
            }

            internal abstract class Result
            {

                public abstract void Match (Action back, Action next);

                internal class Back : Result
                {

                    public Back()
                    {
                    }

                    public override void Match(Action back, Action next)
                    {
                        back();
                    } 
                }

                internal class Next : Result
                {

                    public Next()
                    {
                    }

                    public override void Match(Action back, Action next)
                    {
                        next();
                    } 
                }
            }
        }

        /// <summary>
        /// The hook for the second checkout step, between step one and the Session-less Checkout
        /// step.
        /// </summary>
        protected abstract void CheckoutStep2(CheckoutStep2State state);
        /// <summary>
        /// Back returns to step one, and Next opens the Session-less Checkout step. Checkout's Back
        /// comes back here, so Back and Next move one screen at a time in both directions.
        /// </summary>
        private async Task CheckoutStep2StateRunner(CancellationToken token, CheckoutStep2State state)
        {
            CheckoutStep2(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(CheckoutStep1StateRunner, new CheckoutStep1State());
                },
                () =>
                {
                    Continue(CheckoutStateRunner, new CheckoutState());
                });
        }

        internal class CheckoutStep2State : State<CheckoutStep2State.Result>
        {
            public void CompleteWithBack()
            {
                 completion.TrySetResult(new Result.Back());
            }

            public void CompleteWithNext()
            {
                 completion.TrySetResult(new Result.Next());
            }

            internal abstract class Result
            {

                public abstract void Match (Action back, Action next);

                internal class Back : Result
                {

                    public Back()
                    {
                    }

                    public override void Match(Action back, Action next)
                    {
                        back();
                    } 
                }

                internal class Next : Result
                {

                    public Next()
                    {
                    }

                    public override void Match(Action back, Action next)
                    {
                        next();
                    } 
                }
            }
        }

        /// <summary>
        /// The hook that runs after the thank-you screen closes, before the profile tab appears.
        /// </summary>
        protected abstract void ClearThankYouParams(ClearThankYouParamsState state);
        /// <summary>
        /// The last link in the purchase chain: Checkout, then SaveThankYouParams, then ThankYou,
        /// then this step. It sends the user to the profile tab, not back to the cart.
        /// </summary>
        private async Task ClearThankYouParamsStateRunner(CancellationToken token, ClearThankYouParamsState state)
        {
            ClearThankYouParams(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(ProfileTabStateRunner, new ProfileTabState());
                });
        }

        internal class ClearThankYouParamsState : State<ClearThankYouParamsState.Result>
        {
            public void CompleteWithNext()
            {
                 completion.TrySetResult(new Result.Next());
            }

            internal abstract class Result
            {

                public abstract void Match (Action next);

                internal class Next : Result
                {

                    public Next()
                    {
                    }

                    public override void Match(Action next)
                    {
                        next();
                    } 
                }
            }
        }

        /// <summary>
        /// The hook for the condition info screen, opened from the cart.
        /// </summary>
        protected abstract void ConditionInfo(ConditionInfoState state);
        /// <summary>
        /// Reached only from the cart tab's OpenConditionInfo, and it closes back to the cart with
        /// a fresh CartTabState.
        /// </summary>
        private async Task ConditionInfoStateRunner(CancellationToken token, ConditionInfoState state)
        {
            ConditionInfo(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(CartTabStateRunner, new CartTabState());
                });
        }

        internal class ConditionInfoState : State<ConditionInfoState.Result>
        {
            public void CompleteWithClose()
            {
                 completion.TrySetResult(new Result.Close());
            }

            internal abstract class Result
            {

                public abstract void Match (Action close);

                internal class Close : Result
                {

                    public Close()
                    {
                    }

                    public override void Match(Action close)
                    {
                        close();
                    } 
                }
            }
        }

        /// <summary>
        /// The hook for Facebook sign-in on the cart-side branch.
        /// </summary>
        protected abstract void FacebookSignIn(FacebookSignInState state);
        /// <summary>
        /// Close returns to Login. Continue passes both the Session and the Facebook profile, which
        /// selects the IsUserCompleted runner whose third parameter is a FacebookUserProfile.
        /// </summary>
        private async Task FacebookSignInStateRunner(CancellationToken token, FacebookSignInState state)
        {
            FacebookSignIn(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(LoginStateRunner, new LoginState());
                },
                (it1, it2) =>
                {
                    Continue(IsUserCompletedStateRunner, new IsUserCompletedState(), it1, it2);
                });
        }

        /// <summary>
        /// Named Close rather than Cancel, unlike the Apple and Google states. Only the case names
        /// differ; routing uses position, not name.
        /// </summary>
        internal class FacebookSignInState : State<FacebookSignInState.Result>
        {
            public void CompleteWithClose()
            {
                 completion.TrySetResult(new Result.Close());
            }

            /// <summary>
            /// Both values are stored in the Continue case, and Match hands them together to the
            /// second callback.
            /// </summary>
            public void CompleteWithContinue(Session arg0, Services.FacebookUserProfile arg1)
            {
                 completion.TrySetResult(new Result.Continue(arg0, arg1));
            }

            internal abstract class Result
            {

                public abstract void Match (Action close, Action<Session, Services.FacebookUserProfile> @continue);

                internal class Close : Result
                {

                    public Close()
                    {
                    }

                    public override void Match(Action close, Action<Session, Services.FacebookUserProfile> @continue)
                    {
                        close();
                    } 
                }

                internal class Continue : Result
                {

                    private Session result0;
                    private Services.FacebookUserProfile result1;
                    
                    public Continue(Session arg0, Services.FacebookUserProfile arg1)
                    {
                        result0 = arg0;
                        result1 = arg1;
                    }

                    public override void Match(Action close, Action<Session, Services.FacebookUserProfile> @continue)
                    {
                        @continue(result0, result1);
                    } 
                }
            }
        }

        /// <summary>
        /// The Facebook sign-in hook for the profile-side branch. It receives the same state type
        /// as FacebookSignIn.
        /// </summary>
        protected abstract void FacebookSignIn2(FacebookSignInState state);
        /// <summary>
        /// Close returns to Login2, and Continue goes to the IsUserCompleted2 overload that takes a
        /// FacebookUserProfile.
        /// </summary>
        private async Task FacebookSignIn2StateRunner(CancellationToken token, FacebookSignInState state)
        {
            FacebookSignIn2(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(Login2StateRunner, new LoginState());
                },
                (it1, it2) =>
                {
                    Continue(IsUserCompleted2StateRunner, new IsUserCompletedState(), it1, it2);
                });
        }

        /// <summary>
        /// The tutorial hook for first starts. It shares TutorialState with Tutorial but is a
        /// separate method, so the subclass can tell the two cases apart.
        /// </summary>
        protected abstract void FirstTutorial(TutorialState state);
        /// <summary>
        /// Reached only from IsFirstStart's Yes. Closing leads to the camera tab, whereas the
        /// Tutorial step leads back to the profile tab.
        /// </summary>
        private async Task FirstTutorialStateRunner(CancellationToken token, TutorialState state)
        {
            FirstTutorial(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(CameraTabStateRunner, new CameraTabState());
                });
        }

        /// <summary>
        /// The hook for Google sign-in on the cart-side branch.
        /// </summary>
        protected abstract void GoogleSignIn(GoogleSignInState state);
        /// <summary>
        /// Cancel returns to Login. Continue passes the Session and the Google profile, which
        /// selects the IsUserCompleted runner that takes a GoogleHelperUserProfile.
        /// </summary>
        private async Task GoogleSignInStateRunner(CancellationToken token, GoogleSignInState state)
        {
            GoogleSignIn(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(LoginStateRunner, new LoginState());
                },
                (it1, it2) =>
                {
                    Continue(IsUserCompletedStateRunner, new IsUserCompletedState(), it1, it2);
                });
        }

        /// <summary>
        /// Has two outcomes: Cancel with no data, or Continue with a Session and a Google profile.
        /// It is shared by both Google sign-in steps.
        /// </summary>
        internal class GoogleSignInState : State<GoogleSignInState.Result>
        {
            public void CompleteWithCancel()
            {
                 completion.TrySetResult(new Result.Cancel());
            }

            public void CompleteWithContinue(Session arg0, Services.GoogleHelperUserProfile arg1)
            {
                 completion.TrySetResult(new Result.Continue(arg0, arg1));
            }

            internal abstract class Result
            {

                public abstract void Match (Action cancel, Action<Session, Services.GoogleHelperUserProfile> @continue);

                internal class Cancel : Result
                {

                    public Cancel()
                    {
                    }

                    public override void Match(Action cancel, Action<Session, Services.GoogleHelperUserProfile> @continue)
                    {
                        cancel();
                    } 
                }

                internal class Continue : Result
                {

                    private Session result0;
                    private Services.GoogleHelperUserProfile result1;
                    
                    public Continue(Session arg0, Services.GoogleHelperUserProfile arg1)
                    {
                        result0 = arg0;
                        result1 = arg1;
                    }

                    public override void Match(Action cancel, Action<Session, Services.GoogleHelperUserProfile> @continue)
                    {
                        @continue(result0, result1);
                    } 
                }
            }
        }

        /// <summary>
        /// The Google sign-in hook for the profile-side branch.
        /// </summary>
        protected abstract void GoogleSignIn2(GoogleSignInState state);
        /// <summary>
        /// Cancel returns to Login2, and Continue goes to the IsUserCompleted2 overload that takes
        /// a GoogleHelperUserProfile.
        /// </summary>
        private async Task GoogleSignIn2StateRunner(CancellationToken token, GoogleSignInState state)
        {
            GoogleSignIn2(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(Login2StateRunner, new LoginState());
                },
                (it1, it2) =>
                {
                    Continue(IsUserCompleted2StateRunner, new IsUserCompletedState(), it1, it2);
                });
        }

        /// <summary>
        /// The hook for the home page, opened from the camera or search tab.
        /// </summary>
        protected abstract void HomePage(HomePageState state);
        /// <summary>
        /// OpenInfo and OpenProfile both store ProfileTabStateRunner, so these two outcomes lead to
        /// the same next step.
        /// </summary>
        private async Task HomePageStateRunner(CancellationToken token, HomePageState state)
        {
            HomePage(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(CartTabStateRunner, new CartTabState());
                },
                () =>
                {
                    Continue(ProfileTabStateRunner, new ProfileTabState());
                },
                () =>
                {
                    Continue(ProfileTabStateRunner, new ProfileTabState());
                });
        }

        /// <summary>
        /// The home page state. The flow reaches it only through the OpenHome outcome of the camera
        /// and search tabs.
        /// </summary>
        internal class HomePageState : State<HomePageState.Result>
        {
            public void CompleteWithOpenCart()
            {
                 completion.TrySetResult(new Result.OpenCart());
            }

            public void CompleteWithOpenInfo()
            {
                 completion.TrySetResult(new Result.OpenInfo());
            }

            public void CompleteWithOpenProfile()
            {
                 completion.TrySetResult(new Result.OpenProfile());
            }

            internal abstract class Result
            {

                public abstract void Match (Action opencart, Action openinfo, Action openprofile);

                internal class OpenCart : Result
                {

                    public OpenCart()
                    {
                    }

                    public override void Match(Action opencart, Action openinfo, Action openprofile)
                    {
                        opencart();
                    } 
                }

                internal class OpenInfo : Result
                {

                    public OpenInfo()
                    {
                    }

                    public override void Match(Action opencart, Action openinfo, Action openprofile)
                    {
                        openinfo();
                    } 
                }

                internal class OpenProfile : Result
                {

                    public OpenProfile()
                    {
                    }

                    public override void Match(Action opencart, Action openinfo, Action openprofile)
                    {
                        openprofile();
                    } 
                }
            }
        }

        /// <summary>
        /// The hook that decides whether this is a first start. It is called with nothing but the
        /// state.
        /// </summary>
        protected abstract void IsFirstStart(IsFirstStartState state);
        /// <summary>
        /// The first step of RunFromStart, and the Default outcome of notification parsing. No goes
        /// straight to the camera tab. Yes shows FirstTutorial, which also ends at the camera tab,
        /// so both paths meet there.
        /// </summary>
        private async Task IsFirstStartStateRunner(CancellationToken token, IsFirstStartState state)
        {
            IsFirstStart(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(CameraTabStateRunner, new CameraTabState());
                },
                () =>
                {
                    Continue(FirstTutorialStateRunner, new TutorialState());
                });
        }

        /// <summary>
        /// Has two data-free outcomes. Match takes No first, which matches the lambda order in the
        /// runner.
        /// </summary>
        internal class IsFirstStartState : State<IsFirstStartState.Result>
        {
            public void CompleteWithNo()
            {
                 completion.TrySetResult(new Result.No());
            }

            public void CompleteWithYes()
            {
                 completion.TrySetResult(new Result.Yes());
            }

            internal abstract class Result
            {

                public abstract void Match (Action no, Action yes);

                internal class No : Result
                {

                    public No()
                    {
                    }

                    public override void Match(Action no, Action yes)
                    {
                        no();
                    } 
                }

                internal class Yes : Result
                {

                    public Yes()
                    {
                    }

                    public override void Match(Action no, Action yes)
                    {
                        yes();
                    } 
                }
            }
        }

        /// <summary>
        /// The hook that checks for an existing session before checkout.
        /// </summary>
        protected abstract void IsLoggedIn(IsLoggedInState state);
        /// <summary>
        /// Reached only from the cart's OpenCheckout. No opens Login, and Yes carries the existing
        /// Session straight to the profile-completeness check, skipping the login screen.
        /// </summary>
        private async Task IsLoggedInStateRunner(CancellationToken token, IsLoggedInState state)
        {
            IsLoggedIn(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(LoginStateRunner, new LoginState());
                },
                (it1) =>
                {
                    Continue(IsUserCompletedStateRunner, new IsUserCompletedState(), it1);
                });
        }

        /// <summary>
        /// Only the Yes case carries data, the Session that IsUserCompleted receives.
        /// </summary>
        internal class IsLoggedInState : State<IsLoggedInState.Result>
        {
            public void CompleteWithNo()
            {
                 completion.TrySetResult(new Result.No());
            }

            public void CompleteWithYes(Session arg0)
            {
                 completion.TrySetResult(new Result.Yes(arg0));
            }

            internal abstract class Result
            {

                public abstract void Match (Action no, Action<Session> yes);

                internal class No : Result
                {

                    public No()
                    {
                    }

                    public override void Match(Action no, Action<Session> yes)
                    {
                        no();
                    } 
                }

                internal class Yes : Result
                {

                    private Session result0;
                    
                    public Yes(Session arg0)
                    {
                        result0 = arg0;
                    }

                    public override void Match(Action no, Action<Session> yes)
                    {
                        yes(result0);
                    } 
                }
            }
        }

        /// <summary>
        /// The hook for the completeness check when only a Session is known.
        /// </summary>
        protected abstract void IsUserCompleted(IsUserCompletedState state, Session arg0);
        /// <summary>
        /// The shared landing step for the cart-side branch, reached from IsLoggedIn, LoginSuccess,
        /// Apple sign-in and completed registration. Error returns to Login. Yes passes
        /// CheckoutParams on to be saved before checkout step one.
        /// </summary>
        private async Task IsUserCompletedStateRunner(CancellationToken token, IsUserCompletedState state, Session arg0)
        {
            IsUserCompleted(state, arg0);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(LoginStateRunner, new LoginState());
                },
                (it1) =>
                {
                    Continue(SaveCheckoutParamsStateRunner, new SaveCheckoutParamsState(), it1);
                });
        }

        /// <summary>
        /// The overload used after Facebook sign-in, so the hook also receives the Facebook
        /// profile.
        /// </summary>
        protected abstract void IsUserCompleted(IsUserCompletedState state, Session arg0, Services.FacebookUserProfile arg1);
        /// <summary>
        /// The hook receives the profile, but routing is identical to the Session-only overload:
        /// Error goes to Login and Yes goes to SaveCheckoutParams.
        /// </summary>
        private async Task IsUserCompletedStateRunner(CancellationToken token, IsUserCompletedState state, Session arg0, Services.FacebookUserProfile arg1)
        {
            IsUserCompleted(state, arg0, arg1);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(LoginStateRunner, new LoginState());
                },
                (it1) =>
                {
                    Continue(SaveCheckoutParamsStateRunner, new SaveCheckoutParamsState(), it1);
                });
        }

        /// <summary>
        /// The overload used after Google sign-in, with the Google profile.
        /// </summary>
        protected abstract void IsUserCompleted(IsUserCompletedState state, Session arg0, Services.GoogleHelperUserProfile arg1);
        /// <summary>
        /// Routes like the other two IsUserCompleted runners; only the hook's arguments differ.
        /// </summary>
        private async Task IsUserCompletedStateRunner(CancellationToken token, IsUserCompletedState state, Session arg0, Services.GoogleHelperUserProfile arg1)
        {
            IsUserCompleted(state, arg0, arg1);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(LoginStateRunner, new LoginState());
                },
                (it1) =>
                {
                    Continue(SaveCheckoutParamsStateRunner, new SaveCheckoutParamsState(), it1);
                });
        }

        /// <summary>
        /// The profile-side completeness hook for a Session alone.
        /// </summary>
        protected abstract void IsUserCompleted2(IsUserCompletedState state, Session arg0);
        /// <summary>
        /// The profile-side variant. Error goes to the profile tab rather than to Login, and Yes
        /// goes through SaveCheckoutParams2, which also ends at the profile tab. This branch
        /// therefore returns to the profile instead of entering checkout.
        /// </summary>
        private async Task IsUserCompleted2StateRunner(CancellationToken token, IsUserCompletedState state, Session arg0)
        {
            IsUserCompleted2(state, arg0);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(ProfileTabStateRunner, new ProfileTabState());
                },
                (it1) =>
                {
                    Continue(SaveCheckoutParams2StateRunner, new SaveCheckoutParamsState(), it1);
                });
        }

        /// <summary>
        /// The profile-side overload with a Facebook profile.
        /// </summary>
        protected abstract void IsUserCompleted2(IsUserCompletedState state, Session arg0, Services.FacebookUserProfile arg1);
        /// <summary>
        /// Routes like the Session-only IsUserCompleted2 runner.
        /// </summary>
        private async Task IsUserCompleted2StateRunner(CancellationToken token, IsUserCompletedState state, Session arg0, Services.FacebookUserProfile arg1)
        {
            IsUserCompleted2(state, arg0, arg1);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(ProfileTabStateRunner, new ProfileTabState());
                },
                (it1) =>
                {
                    Continue(SaveCheckoutParams2StateRunner, new SaveCheckoutParamsState(), it1);
                });
        }

        /// <summary>
        /// The profile-side overload with a Google profile.
        /// </summary>
        protected abstract void IsUserCompleted2(IsUserCompletedState state, Session arg0, Services.GoogleHelperUserProfile arg1);
        /// <summary>
        /// Routes like the other IsUserCompleted2 runners.
        /// </summary>
        private async Task IsUserCompleted2StateRunner(CancellationToken token, IsUserCompletedState state, Session arg0, Services.GoogleHelperUserProfile arg1)
        {
            IsUserCompleted2(state, arg0, arg1);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(ProfileTabStateRunner, new ProfileTabState());
                },
                (it1) =>
                {
                    Continue(SaveCheckoutParams2StateRunner, new SaveCheckoutParamsState(), it1);
                });
        }

        /// <summary>
        /// Shared by all six IsUserCompleted steps. Error carries nothing, and Yes carries the
        /// CheckoutParams that the following save step receives.
        /// </summary>
        internal class IsUserCompletedState : State<IsUserCompletedState.Result>
        {
            public void CompleteWithError()
            {
                 completion.TrySetResult(new Result.Error());
            }

            public void CompleteWithYes(CheckoutParams arg0)
            {
                 completion.TrySetResult(new Result.Yes(arg0));
            }

            internal abstract class Result
            {

                public abstract void Match (Action error, Action<CheckoutParams> yes);

                internal class Error : Result
                {

                    public Error()
                    {
                    }

                    public override void Match(Action error, Action<CheckoutParams> yes)
                    {
                        error();
                    } 
                }

                internal class Yes : Result
                {

                    private CheckoutParams result0;
                    
                    public Yes(CheckoutParams arg0)
                    {
                        result0 = arg0;
                    }

                    public override void Match(Action error, Action<CheckoutParams> yes)
                    {
                        yes(result0);
                    } 
                }
            }
        }

        /// <summary>
        /// The hook for the cart-side login screen.
        /// </summary>
        protected abstract void Login(LoginState state);
        /// <summary>
        /// Reached from IsLoggedIn's No and from every cancel, close or error in its own branch.
        /// Close goes to the cart tab, and the three provider outcomes open their sign-in steps.
        /// LoginSuccess carries a Session to the completeness check, and OpenRegistration opens
        /// registration.
        /// </summary>
        private async Task LoginStateRunner(CancellationToken token, LoginState state)
        {
            Login(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(AppleSignInStateRunner, new AppleSignInState());
                },
                () =>
                {
                    Continue(CartTabStateRunner, new CartTabState());
                },
                () =>
                {
                    Continue(FacebookSignInStateRunner, new FacebookSignInState());
                },
                () =>
                {
                    Continue(GoogleSignInStateRunner, new GoogleSignInState());
                },
                (it1) =>
                {
                    Continue(IsUserCompletedStateRunner, new IsUserCompletedState(), it1);
                },
                () =>
                {
                    Continue(RegistrationStateRunner, new RegistrationState());
                });
        }

        /// <summary>
        /// The hook for the profile-side login screen. It uses the same LoginState as Login.
        /// </summary>
        protected abstract void Login2(LoginState state);
        /// <summary>
        /// Reached from the profile tab's OpenLogin and from failures in its own branch. It has the
        /// same six outcomes as Login, but each provider, success and registration outcome goes to
        /// its 2 variant, and Close returns to the profile tab instead of the cart.
        /// </summary>
        private async Task Login2StateRunner(CancellationToken token, LoginState state)
        {
            Login2(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(AppleSignIn2StateRunner, new AppleSignInState());
                },
                () =>
                {
                    Continue(ProfileTabStateRunner, new ProfileTabState());
                },
                () =>
                {
                    Continue(FacebookSignIn2StateRunner, new FacebookSignInState());
                },
                () =>
                {
                    Continue(GoogleSignIn2StateRunner, new GoogleSignInState());
                },
                (it1) =>
                {
                    Continue(IsUserCompleted2StateRunner, new IsUserCompletedState(), it1);
                },
                () =>
                {
                    Continue(Registration2StateRunner, new RegistrationState());
                });
        }

        /// <summary>
        /// Shared by Login and Login2. LoginSuccess is the only case that carries data.
        /// </summary>
        internal class LoginState : State<LoginState.Result>
        {
            public void CompleteWithAppleSignIn()
            {
                 completion.TrySetResult(new Result.AppleSignIn());
            }

            public void CompleteWithClose()
            {
                 completion.TrySetResult(new Result.Close());
            }

            public void CompleteWithFacebookSignIn()
            {
                 completion.TrySetResult(new Result.FacebookSignIn());
            }

            public void CompleteWithGoogleSignIn()
            {
                 completion.TrySetResult(new Result.GoogleSignIn());
            }

            public void CompleteWithLoginSuccess(Session arg0)
            {
                 completion.TrySetResult(new Result.LoginSuccess(arg0));
            }

            public void CompleteWithOpenRegistration()
            {
                 completion.TrySetResult(new Result.OpenRegistration());
            }

            internal abstract class Result
            {

                /// <summary>
                /// Six callbacks in a fixed order. LoginSuccess, the fifth, is the only one with an
                /// argument, which is why both login runners pass a one-parameter lambda in that
                /// position.
                /// </summary>
                public abstract void Match (Action applesignin, Action close, Action facebooksignin, Action googlesignin, Action<Session> loginsuccess, Action openregistration);

                internal class AppleSignIn : Result
                {

                    public AppleSignIn()
                    {
                    }

                    public override void Match(Action applesignin, Action close, Action facebooksignin, Action googlesignin, Action<Session> loginsuccess, Action openregistration)
                    {
                        applesignin();
                    } 
                }

                internal class Close : Result
                {

                    public Close()
                    {
                    }

                    public override void Match(Action applesignin, Action close, Action facebooksignin, Action googlesignin, Action<Session> loginsuccess, Action openregistration)
                    {
                        close();
                    } 
                }

                internal class FacebookSignIn : Result
                {

                    public FacebookSignIn()
                    {
                    }

                    public override void Match(Action applesignin, Action close, Action facebooksignin, Action googlesignin, Action<Session> loginsuccess, Action openregistration)
                    {
                        facebooksignin();
                    } 
                }

                internal class GoogleSignIn : Result
                {

                    public GoogleSignIn()
                    {
                    }

                    public override void Match(Action applesignin, Action close, Action facebooksignin, Action googlesignin, Action<Session> loginsuccess, Action openregistration)
                    {
                        googlesignin();
                    } 
                }

                internal class LoginSuccess : Result
                {

                    private Session result0;
                    
                    public LoginSuccess(Session arg0)
                    {
                        result0 = arg0;
                    }

                    public override void Match(Action applesignin, Action close, Action facebooksignin, Action googlesignin, Action<Session> loginsuccess, Action openregistration)
                    {
                        loginsuccess(result0);
                    } 
                }

                internal class OpenRegistration : Result
                {

                    public OpenRegistration()
                    {
                    }

                    public override void Match(Action applesignin, Action close, Action facebooksignin, Action googlesignin, Action<Session> loginsuccess, Action openregistration)
                    {
                        openregistration();
                    } 
                }
            }
        }

        /// <summary>
        /// The store-review hook on the notification path. It receives the same state type as
        /// OpenStoreForReview.
        /// </summary>
        protected abstract void NotificationOpenStoreForReview(OpenStoreForReviewState state);
        /// <summary>
        /// Shares OpenStoreForReviewState with OpenStoreForReview, but Next goes to the search tab
        /// instead of back to the transaction history.
        /// </summary>
        private async Task NotificationOpenStoreForReviewStateRunner(CancellationToken token, OpenStoreForReviewState state)
        {
            NotificationOpenStoreForReview(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(SearchTabStateRunner, new SearchTabState());
                });
        }

        /// <summary>
        /// The review prompt hook. It receives the string carried by ParseNotification's Review
        /// outcome.
        /// </summary>
        protected abstract void NotificationReviewPage(NotificationReviewPageState state, string arg0);
        /// <summary>
        /// The string is passed to the hook unchanged and is not carried further. NotNow goes to
        /// search, a bad rating to the contacts page, and a good rating to the store-review step
        /// above, which also ends at search.
        /// </summary>
        private async Task NotificationReviewPageStateRunner(CancellationToken token, NotificationReviewPageState state, string arg0)
        {
            NotificationReviewPage(state, arg0);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(SearchTabStateRunner, new SearchTabState());
                },
                () =>
                {
                    Continue(WebContactsStateRunner, new WebContactsState());
                },
                () =>
                {
                    Continue(NotificationOpenStoreForReviewStateRunner, new OpenStoreForReviewState());
                });
        }

        /// <summary>
        /// Has three data-free outcomes, in the order NotNow, StarsBad, StarsGood, matching the
        /// runner's lambdas.
        /// </summary>
        internal class NotificationReviewPageState : State<NotificationReviewPageState.Result>
        {
            public void CompleteWithNotNow()
            {
                 completion.TrySetResult(new Result.NotNow());
            }

            public void CompleteWithStarsBad()
            {
                 completion.TrySetResult(new Result.StarsBad());
            }

            public void CompleteWithStarsGood()
            {
                 completion.TrySetResult(new Result.StarsGood());
            }

            internal abstract class Result
            {

                public abstract void Match (Action notnow, Action starsbad, Action starsgood);

                internal class NotNow : Result
                {

                    public NotNow()
                    {
                    }

                    public override void Match(Action notnow, Action starsbad, Action starsgood)
                    {
                        notnow();
                    } 
                }

                internal class StarsBad : Result
                {

                    public StarsBad()
                    {
                    }

                    public override void Match(Action notnow, Action starsbad, Action starsgood)
                    {
                        starsbad();
                    } 
                }

                internal class StarsGood : Result
                {

                    public StarsGood()
                    {
                    }

                    public override void Match(Action notnow, Action starsbad, Action starsgood)
                    {
                        starsgood();
                    } 
                }
            }
        }

        /// <summary>
        /// The store-review hook reached from the transaction history.
        /// </summary>
        protected abstract void OpenStoreForReview(OpenStoreForReviewState state);
        /// <summary>
        /// Reached from WebTransactionsHistory's ReviewGood. Next returns there with a new state,
        /// so the history page is shown again after the store step.
        /// </summary>
        private async Task OpenStoreForReviewStateRunner(CancellationToken token, OpenStoreForReviewState state)
        {
            OpenStoreForReview(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(WebTransactionsHistoryStateRunner, new WebTransactionsHistoryState());
                });
        }

        internal class OpenStoreForReviewState : State<OpenStoreForReviewState.Result>
        {
            public void CompleteWithNext()
            {
                 completion.TrySetResult(new Result.Next());
            }

            internal abstract class Result
            {

                public abstract void Match (Action next);

                internal class Next : Result
                {

                    public Next()
                    {
                    }

                    public override void Match(Action next)
                    {
                        next();
                    } 
                }
            }
        }

        /// <summary>
        /// The order-details hook. It receives the Session from Checkout's OpenOrderDetails.
        /// </summary>
        protected abstract void OrderDetails(OrderDetailsState state, Session arg0);
        /// <summary>
        /// Close must supply a Session, which becomes the argument of the Session overload of the
        /// Checkout step. The session that comes back is whatever the hook passes to
        /// CompleteWithClose.
        /// </summary>
        private async Task OrderDetailsStateRunner(CancellationToken token, OrderDetailsState state, Session arg0)
        {
            OrderDetails(state, arg0);
            (await state.GetResult(token)).Match(
                (it1) =>
                {
                    Continue(CheckoutStateRunner, new CheckoutState(), it1);
                });
        }

        internal class OrderDetailsState : State<OrderDetailsState.Result>
        {
            public void CompleteWithClose(Session arg0)
            {
                 completion.TrySetResult(new Result.Close(arg0));
            }

            internal abstract class Result
            {

                public abstract void Match (Action<Session> close);

                internal class Close : Result
                {

                    private Session result0;
                    
                    public Close(Session arg0)
                    {
                        result0 = arg0;
                    }

                    public override void Match(Action<Session> close)
                    {
                        close(result0);
                    } 
                }
            }
        }

        /// <summary>
        /// The notification-parsing hook. It receives the dictionary given to
        /// RunFromPushNotification.
        /// </summary>
        protected abstract void ParseNotification(ParseNotificationState state, IDictionary<string, string> arg0);
        /// <summary>
        /// The first step of RunFromPushNotification. Default falls back to the normal start check.
        /// PromoCode passes NotificationParams to the SearchTab overload that accepts them, and
        /// Review passes a string to the notification review page. Example: if the hook calls
        /// CompleteWithDefault, the run continues exactly as RunFromStart would.
        /// </summary>
        private async Task ParseNotificationStateRunner(CancellationToken token, ParseNotificationState state, IDictionary<string, string> arg0)
        {
            ParseNotification(state, arg0);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(IsFirstStartStateRunner, new IsFirstStartState());
                },
                (it1) =>
                {
                    Continue(SearchTabStateRunner, new SearchTabState(), it1);
                },
                (it1) =>
                {
                    Continue(NotificationReviewPageStateRunner, new NotificationReviewPageState(), it1);
                });
        }

        /// <summary>
        /// Three outcomes, two of them with data: a NotificationParams for PromoCode and a string
        /// for Review.
        /// </summary>
        internal class ParseNotificationState : State<ParseNotificationState.Result>
        {
            public void CompleteWithDefault()
            {
                 completion.TrySetResult(new Result.Default());
            }

            public void CompleteWithPromoCode(NotificationParams arg0)
            {
                 completion.TrySetResult(new Result.PromoCode(arg0));
            }

            public void CompleteWithReview(string arg0)
            {
                 completion.TrySetResult(new Result.Review(arg0));
            }

            internal abstract class Result
            {

                public abstract void Match (Action @default, Action<NotificationParams> promocode, Action<string> review);

                internal class Default : Result
                {

                    public Default()
                    {
                    }

                    public override void Match(Action @default, Action<NotificationParams> promocode, Action<string> review)
                    {
                        @default();
                    } 
                }

                internal class PromoCode : Result
                {

                    private NotificationParams result0;
                    
                    public PromoCode(NotificationParams arg0)
                    {
                        result0 = arg0;
                    }

                    public override void Match(Action @default, Action<NotificationParams> promocode, Action<string> review)
                    {
                        promocode(result0);
                    } 
                }

                internal class Review : Result
                {

                    private string result0;
                    
                    public Review(string arg0)
                    {
                        result0 = arg0;
                    }

                    public override void Match(Action @default, Action<NotificationParams> promocode, Action<string> review)
                    {
                        review(result0);
                    } 
                }
            }
        }

        /// <summary>
        /// The hook for the profile tab, where the tutorial, web pages and profile-side login
        /// branch return.
        /// </summary>
        protected abstract void ProfileTab(ProfileTabState state);
        /// <summary>
        /// Has nine outcomes. OpenLogin enters the Login2 branch, and OpenTutorial opens Tutorial,
        /// which comes back here. Example: CompleteWithOpenHistory yields OpenHistory, whose Match
        /// calls the fourth lambda and stores WebTransactionsHistoryStateRunner.
        /// </summary>
        private async Task ProfileTabStateRunner(CancellationToken token, ProfileTabState state)
        {
            ProfileTab(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(CameraTabStateRunner, new CameraTabState());
                },
                () =>
                {
                    Continue(CartTabStateRunner, new CartTabState());
                },
                () =>
                {
                    Continue(WebContactsStateRunner, new WebContactsState());
                },
                () =>
                {
                    Continue(WebTransactionsHistoryStateRunner, new WebTransactionsHistoryState());
                },
                () =>
                {
                    Continue(Login2StateRunner, new LoginState());
                },
                () =>
                {
                    Continue(SearchTabStateRunner, new SearchTabState());
                },
                () =>
                {
                    Continue(WebTermsStateRunner, new WebTermsState());
                },
                () =>
                {
                    Continue(TutorialStateRunner, new TutorialState());
                },
                () =>
                {
                    Continue(WebUserGuideStateRunner, new WebUserGuideState());
                });
        }

        /// <summary>
        /// The profile tab state. Every outcome is data-free, so switching from this tab never
        /// passes arguments.
        /// </summary>
        internal class ProfileTabState : State<ProfileTabState.Result>
        {
            public void CompleteWithOpenCamera()
            {
                 completion.TrySetResult(new Result.OpenCamera());
            }

            public void CompleteWithOpenCart()
            {
                 completion.TrySetResult(new Result.OpenCart());
            }

            public void CompleteWithOpenContacts()
            {
                 completion.TrySetResult(new Result.OpenContacts());
            }

            public void CompleteWithOpenHistory()
            {
                 completion.TrySetResult(new Result.OpenHistory());
            }

            public void CompleteWithOpenLogin()
            {
                 completion.TrySetResult(new Result.OpenLogin());
            }

            public void CompleteWithOpenSearch()
            {
                 completion.TrySetResult(new Result.OpenSearch());
            }

            public void CompleteWithOpenTerms()
            {
                 completion.TrySetResult(new Result.OpenTerms());
            }

            public void CompleteWithOpenTutorial()
            {
                 completion.TrySetResult(new Result.OpenTutorial());
            }

            public void CompleteWithOpenUserGuide()
            {
                 completion.TrySetResult(new Result.OpenUserGuide());
            }

            internal abstract class Result
            {

                /// <summary>
                /// These nine callbacks must stay in the same order as the nine lambdas in
                /// ProfileTabStateRunner; shifting one would reroute every case after it.
                /// </summary>
                public abstract void Match (Action opencamera, Action opencart, Action opencontacts, Action openhistory, Action openlogin, Action opensearch, Action openterms, Action opentutorial, Action openuserguide);

                internal class OpenCamera : Result
                {

                    public OpenCamera()
                    {
                    }

                    public override void Match(Action opencamera, Action opencart, Action opencontacts, Action openhistory, Action openlogin, Action opensearch, Action openterms, Action opentutorial, Action openuserguide)
                    {
                        opencamera();
                    } 
                }

                internal class OpenCart : Result
                {

                    public OpenCart()
                    {
                    }

                    public override void Match(Action opencamera, Action opencart, Action opencontacts, Action openhistory, Action openlogin, Action opensearch, Action openterms, Action opentutorial, Action openuserguide)
                    {
                        opencart();
                    } 
                }

                internal class OpenContacts : Result
                {

                    public OpenContacts()
                    {
                    }

                    public override void Match(Action opencamera, Action opencart, Action opencontacts, Action openhistory, Action openlogin, Action opensearch, Action openterms, Action opentutorial, Action openuserguide)
                    {
                        opencontacts();
                    } 
                }

                internal class OpenHistory : Result
                {

                    public OpenHistory()
                    {
                    }

                    public override void Match(Action opencamera, Action opencart, Action opencontacts, Action openhistory, Action openlogin, Action opensearch, Action openterms, Action opentutorial, Action openuserguide)
                    {
                        openhistory();
                    } 
                }

                internal class OpenLogin : Result
                {

                    public OpenLogin()
                    {
                    }

                    public override void Match(Action opencamera, Action opencart, Action opencontacts, Action openhistory, Action openlogin, Action opensearch, Action openterms, Action opentutorial, Action openuserguide)
                    {
                        openlogin();
                    } 
                }

                internal class OpenSearch : Result
                {

                    public OpenSearch()
                    {
                    }

                    public override void Match(Action opencamera, Action opencart, Action opencontacts, Action openhistory, Action openlogin, Action opensearch, Action openterms, Action opentutorial, Action openuserguide)
                    {
                        opensearch();
                    } 
                }

                internal class OpenTerms : Result
                {

                    public OpenTerms()
                    {
                    }

                    public override void Match(Action opencamera, Action opencart, Action opencontacts, Action openhistory, Action openlogin, Action opensearch, Action openterms, Action opentutorial, Action openuserguide)
                    {
                        openterms();
                    } 
                }

                internal class OpenTutorial : Result
                {

                    public OpenTutorial()
                    {
                    }

                    public override void Match(Action opencamera, Action opencart, Action opencontacts, Action openhistory, Action openlogin, Action opensearch, Action openterms, Action opentutorial, Action openuserguide)
                    {
                        opentutorial();
                    } 
                }

                internal class OpenUserGuide : Result
                {

                    public OpenUserGuide()
                    {
                    }

                    public override void Match(Action opencamera, Action opencart, Action opencontacts, Action openhistory, Action openlogin, Action opensearch, Action openterms, Action opentutorial, Action openuserguide)
                    {
                        openuserguide();
                    } 
                }
            }
        }

        /// <summary>
        /// The registration hook for the cart-side branch.
        /// </summary>
        protected abstract void Registration(RegistrationState state);
        /// <summary>
        /// Close returns to Login. A completed registration carries its Session to the Session-only
        /// IsUserCompleted step.
        /// </summary>
        private async Task RegistrationStateRunner(CancellationToken token, RegistrationState state)
        {
            Registration(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(LoginStateRunner, new LoginState());
                },
                (it1) =>
                {
                    Continue(IsUserCompletedStateRunner, new IsUserCompletedState(), it1);
                });
        }

        /// <summary>
        /// The registration hook for the profile-side branch.
        /// </summary>
        protected abstract void Registration2(RegistrationState state);
        /// <summary>
        /// Close returns to Login2, and a completed registration goes to the Session-only
        /// IsUserCompleted2 step.
        /// </summary>
        private async Task Registration2StateRunner(CancellationToken token, RegistrationState state)
        {
            Registration2(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(Login2StateRunner, new LoginState());
                },
                (it1) =>
                {
                    Continue(IsUserCompleted2StateRunner, new IsUserCompletedState(), it1);
                });
        }

        /// <summary>
        /// Shared by both registration steps. Only RegistrationCompleted carries data.
        /// </summary>
        internal class RegistrationState : State<RegistrationState.Result>
        {
            public void CompleteWithClose()
            {
                 completion.TrySetResult(new Result.Close());
            }

            public void CompleteWithRegistrationCompleted(Session arg0)
            {
                 completion.TrySetResult(new Result.RegistrationCompleted(arg0));
            }

            internal abstract class Result
            {

                public abstract void Match (Action close, Action<Session> registrationcompleted);

                internal class Close : Result
                {

                    public Close()
                    {
                    }

                    public override void Match(Action close, Action<Session> registrationcompleted)
                    {
                        close();
                    } 
                }

                internal class RegistrationCompleted : Result
                {

                    private Session result0;
                    
                    public RegistrationCompleted(Session arg0)
                    {
                        result0 = arg0;
                    }

                    public override void Match(Action close, Action<Session> registrationcompleted)
                    {
                        registrationcompleted(result0);
                    } 
                }
            }
        }

        /// <summary>
        /// The hook that receives the CheckoutParams from IsUserCompleted's Yes.
        /// </summary>
        protected abstract void SaveCheckoutParams(SaveCheckoutParamsState state, CheckoutParams arg0);
        /// <summary>
        /// The parameters go only to the hook; Next starts checkout at step one with no arguments,
        /// so later checkout steps get nothing from here.
        /// </summary>
        private async Task SaveCheckoutParamsStateRunner(CancellationToken token, SaveCheckoutParamsState state, CheckoutParams arg0)
        {
            SaveCheckoutParams(state, arg0);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(CheckoutStep1StateRunner, new CheckoutStep1State());
                });
        }

        /// <summary>
        /// The profile-side counterpart. It has the same signature but a separate hook.
        /// </summary>
        protected abstract void SaveCheckoutParams2(SaveCheckoutParamsState state, CheckoutParams arg0);
        /// <summary>
        /// Next returns to the profile tab rather than starting checkout.
        /// </summary>
        private async Task SaveCheckoutParams2StateRunner(CancellationToken token, SaveCheckoutParamsState state, CheckoutParams arg0)
        {
            SaveCheckoutParams2(state, arg0);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(ProfileTabStateRunner, new ProfileTabState());
                });
        }

        /// <summary>
        /// Shared by both save steps. Next is its only outcome.
        /// </summary>
        internal class SaveCheckoutParamsState : State<SaveCheckoutParamsState.Result>
        {
            public void CompleteWithNext()
            {
                 completion.TrySetResult(new Result.Next());
            }

            internal abstract class Result
            {

                public abstract void Match (Action next);

                internal class Next : Result
                {

                    public Next()
                    {
                    }

                    public override void Match(Action next)
                    {
                        next();
                    } 
                }
            }
        }

        /// <summary>
        /// The hook that receives the ThankYouParams from Checkout's OpenThankYou.
        /// </summary>
        protected abstract void SaveThankYouParams(SaveThankYouParamsState state, ThankYouParams arg0);
        /// <summary>
        /// Next moves on to the thank-you step, which takes no arguments, so these parameters reach
        /// only this hook.
        /// </summary>
        private async Task SaveThankYouParamsStateRunner(CancellationToken token, SaveThankYouParamsState state, ThankYouParams arg0)
        {
            SaveThankYouParams(state, arg0);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(ThankYouStateRunner, new ThankYouState());
                });
        }

        internal class SaveThankYouParamsState : State<SaveThankYouParamsState.Result>
        {
            public void CompleteWithNext()
            {
                 completion.TrySetResult(new Result.Next());
            }

            internal abstract class Result
            {

                public abstract void Match (Action next);

                internal class Next : Result
                {

                    public Next()
                    {
                    }

                    public override void Match(Action next)
                    {
                        next();
                    } 
                }
            }
        }

        /// <summary>
        /// The hook for the search tab without notification data.
        /// </summary>
        protected abstract void SearchTab(SearchTabState state);
        /// <summary>
        /// Reached from the camera, cart and profile tabs, from NotificationOpenStoreForReview and
        /// from the review page's NotNow. The four outcomes lead to camera, cart, home and profile.
        /// </summary>
        private async Task SearchTabStateRunner(CancellationToken token, SearchTabState state)
        {
            SearchTab(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(CameraTabStateRunner, new CameraTabState());
                },
                () =>
                {
                    Continue(CartTabStateRunner, new CartTabState());
                },
                () =>
                {
                    Continue(HomePageStateRunner, new HomePageState());
                },
                () =>
                {
                    Continue(ProfileTabStateRunner, new ProfileTabState());
                });
        }

        /// <summary>
        /// The search hook used when a push notification carried promo data.
        /// </summary>
        protected abstract void SearchTab(SearchTabState state, NotificationParams arg0);
        /// <summary>
        /// Entered only from ParseNotification's PromoCode. After the hook it routes exactly like
        /// the plain SearchTab step, so the NotificationParams are used for this one screen and any
        /// later search visit uses the plain overload.
        /// </summary>
        private async Task SearchTabStateRunner(CancellationToken token, SearchTabState state, NotificationParams arg0)
        {
            SearchTab(state, arg0);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(CameraTabStateRunner, new CameraTabState());
                },
                () =>
                {
                    Continue(CartTabStateRunner, new CartTabState());
                },
                () =>
                {
                    Continue(HomePageStateRunner, new HomePageState());
                },
                () =>
                {
                    Continue(ProfileTabStateRunner, new ProfileTabState());
                });
        }

        /// <summary>
        /// Shared by both SearchTab steps, with four data-free outcomes.
        /// </summary>
        internal class SearchTabState : State<SearchTabState.Result>
        {
            public void CompleteWithOpenCamera()
            {
                 completion.TrySetResult(new Result.OpenCamera());
            }

            public void CompleteWithOpenCart()
            {
                 completion.TrySetResult(new Result.OpenCart());
            }

            public void CompleteWithOpenHome()
            {
                 completion.TrySetResult(new Result.OpenHome());
            }

            public void CompleteWithOpenProfile()
            {
                 completion.TrySetResult(new Result.OpenProfile());
            }

            internal abstract class Result
            {

                public abstract void Match (Action opencamera, Action opencart, Action openhome, Action openprofile);

                internal class OpenCamera : Result
                {

                    public OpenCamera()
                    {
                    }

                    public override void Match(Action opencamera, Action opencart, Action openhome, Action openprofile)
                    {
                        opencamera();
                    } 
                }

                internal class OpenCart : Result
                {

                    public OpenCart()
                    {
                    }

                    public override void Match(Action opencamera, Action opencart, Action openhome, Action openprofile)
                    {
                        opencart();
                    } 
                }

                internal class OpenHome : Result
                {

                    public OpenHome()
                    {
                    }

                    public override void Match(Action opencamera, Action opencart, Action openhome, Action openprofile)
                    {
                        openhome();
                    } 
                }

                internal class OpenProfile : Result
                {

                    public OpenProfile()
                    {
                    }

                    public override void Match(Action opencamera, Action opencart, Action openhome, Action openprofile)
                    {
                        openprofile();
                    } 
                }
            }
        }

        /// <summary>
        /// The hook for the thank-you screen after checkout.
        /// </summary>
        protected abstract void ThankYou(ThankYouState state);
        /// <summary>
        /// Close does not open a screen directly. It goes to ClearThankYouParams, so that hook runs
        /// before the profile tab appears.
        /// </summary>
        private async Task ThankYouStateRunner(CancellationToken token, ThankYouState state)
        {
            ThankYou(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(ClearThankYouParamsStateRunner, new ClearThankYouParamsState());
                });
        }

        internal class ThankYouState : State<ThankYouState.Result>
        {
            public void CompleteWithClose()
            {
                 completion.TrySetResult(new Result.Close());
            }

            internal abstract class Result
            {

                public abstract void Match (Action close);

                internal class Close : Result
                {

                    public Close()
                    {
                    }

                    public override void Match(Action close)
                    {
                        close();
                    } 
                }
            }
        }

        /// <summary>
        /// The tutorial hook used from the profile tab.
        /// </summary>
        protected abstract void Tutorial(TutorialState state);
        /// <summary>
        /// Closing returns to the profile tab, unlike FirstTutorial, which ends at the camera tab.
        /// </summary>
        private async Task TutorialStateRunner(CancellationToken token, TutorialState state)
        {
            Tutorial(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(ProfileTabStateRunner, new ProfileTabState());
                });
        }

        /// <summary>
        /// Shared by Tutorial and FirstTutorial. Close is its only outcome.
        /// </summary>
        internal class TutorialState : State<TutorialState.Result>
        {
            public void CompleteWithClose()
            {
                 completion.TrySetResult(new Result.Close());
            }

            internal abstract class Result
            {

                public abstract void Match (Action close);

                internal class Close : Result
                {

                    public Close()
                    {
                    }

                    public override void Match(Action close)
                    {
                        close();
                    } 
                }
            }
        }

        /// <summary>
        /// The hook for the PayPal web page opened from checkout.
        /// </summary>
        protected abstract void WebChangePaypal(WebChangePaypalState state);
        /// <summary>
        /// Closing returns to the Session-less Checkout step with a new CheckoutState, so no
        /// Session is passed on from here.
        /// </summary>
        private async Task WebChangePaypalStateRunner(CancellationToken token, WebChangePaypalState state)
        {
            WebChangePaypal(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(CheckoutStateRunner, new CheckoutState());
                });
        }

        internal class WebChangePaypalState : State<WebChangePaypalState.Result>
        {
            public void CompleteWithClose()
            {
                 completion.TrySetResult(new Result.Close());
            }

            internal abstract class Result
            {

                public abstract void Match (Action close);

                internal class Close : Result
                {

                    public Close()
                    {
                    }

                    public override void Match(Action close)
                    {
                        close();
                    } 
                }
            }
        }

        /// <summary>
        /// The hook for the checkout terms page. It receives the Session from Checkout's OpenTerms.
        /// </summary>
        protected abstract void WebCheckoutTerms(WebCheckoutTermsState state, Session arg0);
        /// <summary>
        /// Close must supply a Session and returns through the Session overload of Checkout.
        /// </summary>
        private async Task WebCheckoutTermsStateRunner(CancellationToken token, WebCheckoutTermsState state, Session arg0)
        {
            WebCheckoutTerms(state, arg0);
            (await state.GetResult(token)).Match(
                (it1) =>
                {
                    Continue(CheckoutStateRunner, new CheckoutState(), it1);
                });
        }

        internal class WebCheckoutTermsState : State<WebCheckoutTermsState.Result>
        {
            public void CompleteWithClose(Session arg0)
            {
                 completion.TrySetResult(new Result.Close(arg0));
            }

            internal abstract class Result
            {

                public abstract void Match (Action<Session> close);

                internal class Close : Result
                {

                    private Session result0;
                    
                    public Close(Session arg0)
                    {
                        result0 = arg0;
                    }

                    public override void Match(Action<Session> close)
                    {
                        close(result0);
                    } 
                }
            }
        }

        /// <summary>
        /// The hook for the contacts web page.
        /// </summary>
        protected abstract void WebContacts(WebContactsState state);
        /// <summary>
        /// Reached from the profile tab and from a bad rating on the notification review page.
        /// Either way, Close goes to the profile tab.
        /// </summary>
        private async Task WebContactsStateRunner(CancellationToken token, WebContactsState state)
        {
            WebContacts(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(ProfileTabStateRunner, new ProfileTabState());
                });
        }

        internal class WebContactsState : State<WebContactsState.Result>
        {
            public void CompleteWithClose()
            {
                 completion.TrySetResult(new Result.Close());
            }

            internal abstract class Result
            {

                public abstract void Match (Action close);

                internal class Close : Result
                {

                    public Close()
                    {
                    }

                    public override void Match(Action close)
                    {
                        close();
                    } 
                }
            }
        }

        /// <summary>
        /// The hook for the terms web page opened from the profile tab.
        /// </summary>
        protected abstract void WebTerms(WebTermsState state);
        /// <summary>
        /// Closing returns to the profile tab with a fresh state.
        /// </summary>
        private async Task WebTermsStateRunner(CancellationToken token, WebTermsState state)
        {
            WebTerms(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(ProfileTabStateRunner, new ProfileTabState());
                });
        }

        internal class WebTermsState : State<WebTermsState.Result>
        {
            public void CompleteWithClose()
            {
                 completion.TrySetResult(new Result.Close());
            }

            internal abstract class Result
            {

                public abstract void Match (Action close);

                internal class Close : Result
                {

                    public Close()
                    {
                    }

                    public override void Match(Action close)
                    {
                        close();
                    } 
                }
            }
        }

        /// <summary>
        /// The hook for the transaction history page.
        /// </summary>
        protected abstract void WebTransactionsHistory(WebTransactionsHistoryState state);
        /// <summary>
        /// Close goes to the profile tab. ReviewBad and ReviewGood each open a page whose only
        /// outcome returns here with a new state, so the history page can be reached again after
        /// either review step.
        /// </summary>
        private async Task WebTransactionsHistoryStateRunner(CancellationToken token, WebTransactionsHistoryState state)
        {
            WebTransactionsHistory(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(ProfileTabStateRunner, new ProfileTabState());
                },
                () =>
                {
                    Continue(BadReviewWebContactsStateRunner, new BadReviewWebContactsState());
                },
                () =>
                {
                    Continue(OpenStoreForReviewStateRunner, new OpenStoreForReviewState());
                });
        }

        internal class WebTransactionsHistoryState : State<WebTransactionsHistoryState.Result>
        {
            public void CompleteWithClose()
            {
                 completion.TrySetResult(new Result.Close());
            }

            public void CompleteWithReviewBad()
            {
                 completion.TrySetResult(new Result.ReviewBad());
            }

            public void CompleteWithReviewGood()
            {
                 completion.TrySetResult(new Result.ReviewGood());
            }

            internal abstract class Result
            {

                /// <summary>
                /// Close comes first, then ReviewBad and ReviewGood, matching the runner's lambda
                /// order.
                /// </summary>
                public abstract void Match (Action close, Action reviewbad, Action reviewgood);

                internal class Close : Result
                {

                    public Close()
                    {
                    }

                    public override void Match(Action close, Action reviewbad, Action reviewgood)
                    {
                        close();
                    } 
                }

                internal class ReviewBad : Result
                {

                    public ReviewBad()
                    {
                    }

                    public override void Match(Action close, Action reviewbad, Action reviewgood)
                    {
                        reviewbad();
                    } 
                }

                internal class ReviewGood : Result
                {

                    public ReviewGood()
                    {
                    }

                    public override void Match(Action close, Action reviewbad, Action reviewgood)
                    {
                        reviewgood();
                    } 
                }
            }
        }

        /// <summary>
        /// The hook for the user guide web page.
        /// </summary>
        protected abstract void WebUserGuide(WebUserGuideState state);
        /// <summary>
        /// Opened from the profile tab; closing returns there with a fresh state.
        /// </summary>
        private async Task WebUserGuideStateRunner(CancellationToken token, WebUserGuideState state)
        {
            WebUserGuide(state);
            (await state.GetResult(token)).Match(
                () =>
                {
                    Continue(ProfileTabStateRunner, new ProfileTabState());
                });
        }

        internal class WebUserGuideState : State<WebUserGuideState.Result>
        {
            public void CompleteWithClose()
            {
                 completion.TrySetResult(new Result.Close());
            }

            internal abstract class Result
            {

                public abstract void Match (Action close);

                internal class Close : Result
                {

                    public Close()
                    {
                    }

                    public override void Match(Action close)
                    {
                        close();
                    } 
                }
            }
        }
    }
}
