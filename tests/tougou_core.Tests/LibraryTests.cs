/*
 * Exercises the shared libraries the app builds on: the static event manager, key-value local
 * storage and its error codes, property validation with the boolean inverter, the hybrid web
 * view's named actions and ready messages, and the tap-gesture helpers for views. The event
 * manager is static, so each test uses its own event name and removes its listeners at the end, so
 * that no handler leaks into another test.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using QuaviVex.CustomControlLib;
using QuaviVex.CustomValidationLib;
using QuaviVex.EventManagerLib;
using QuaviVex.HybridWebViewLib;
using QuaviVex.LocalStorageLib;
using Xamarin.Forms;
using Xunit;

namespace tougou_core.Tests
{
    public class EventManagerTests
    {
        [Fact]
        public void ListenersRunInOrderAndStopByOwnerRemovesOnlyThatOwners()
        {
            var calls = new List<string>();
            object a = new object(), b = new object();
            // Listeners given an owner can later be removed by that owner alone.
            EventManager.Listen("t1", (s, e) => calls.Add("a"), a);
            EventManager.Listen("t1", (s, e) => calls.Add("b"), b);
            EventManager.Listen("t1", (s, e) => calls.Add("none"));
            EventManager.Dispatch("t1", this);
            // Dispatch calls listeners in the order they were added.
            Assert.Equal(new[] { "a", "b", "none" }, calls);

            calls.Clear();
            EventManager.StopListen("t1", a);
            EventManager.Dispatch("t1", this);
            Assert.Equal(new[] { "b", "none" }, calls);

            calls.Clear();
            // StopListen with no owner is expected to remove only the ownerless listener, which is
            // why "b" still runs; it is removed by owner at the end.
            EventManager.StopListen("t1");
            EventManager.Dispatch("t1", this);
            Assert.Equal(new[] { "b" }, calls);
            EventManager.StopListen("t1", b);
        }

        [Fact]
        public void HandlerThatChangesTheListenersLetsTheRestOfTheDispatchRun()
        {
            var calls = new List<string>();
            // This handler clears the event and adds a new listener while a dispatch is running.
            EventManager.Listen("t2", (s, e) =>
            {
                calls.Add("first");
                EventManager.StopListen("t2");
                EventManager.Listen("t2", (s2, e2) => calls.Add("added"));
            });
            EventManager.Listen("t2", (s, e) => calls.Add("second"));
            EventManager.Dispatch("t2", this);
            EventManager.Dispatch("t2", this);
            // The first dispatch still reaches "second", so a handler's changes do not cut short
            // the dispatch in progress. By the second dispatch both ownerless listeners are gone
            // and only "added" runs.
            Assert.Equal(new[] { "first", "second", "added" }, calls);
            EventManager.StopListen("t2");
        }
    }

    public class LocalStorageTests : DeviceDataTest
    {
        [Fact]
        public void LoadAddUpdateDeleteWithTheirErrorCodes()
        {
            // Each operation reports through ErrorCode instead of throwing, so the test reads it
            // after each call.
            var local = new LocalStorage();
            local.Add(new Data { Key = "k", Value = "v1" });
            Assert.Equal((int)ErrorCodes.Success, local.ErrorCode);
            local.Load("k");
            Assert.Equal("v1", local.Result.Value);

            local.Add(new Data { Key = "k", Value = "v2" });
            // Add refuses a key that already exists and leaves "v1" in place; only Update changes
            // the value.
            Assert.Equal((int)ErrorCodes.KeyAlreadyExists, local.ErrorCode);
            local.Update(new Data { Key = "k", Value = "v2" });
            local.Load("k");
            Assert.Equal("v2", local.Result.Value);

            local.Delete("k");
            local.Load("k");
            Assert.Equal((int)ErrorCodes.NotFound, local.ErrorCode);
            // Loading a missing key also clears Result to null, and Update of a missing key
            // reports NotFound instead of inserting it.
            Assert.Null(local.Result);
            local.Update(new Data { Key = "k", Value = "v3" });
            Assert.Equal((int)ErrorCodes.NotFound, local.ErrorCode);

            // Empty keys and empty values are rejected separately, each with its own code.
            local.Load("");
            Assert.Equal((int)ErrorCodes.KeyEmpty, local.ErrorCode);
            local.Add(new Data { Key = "k", Value = "" });
            Assert.Equal((int)ErrorCodes.ValueEmpty, local.ErrorCode);
        }

    }

    public class CustomValidationTests
    {
        class Owner : ValidationBindableBase
        {
            string number;
            public string Number { get => number; set => SetProperty(ref number, value); }
        }

        [Fact]
        public void RegexRuleIsCheckedAgainWhenThePropertyChanges()
        {
            var owner = new Owner { Number = "T123" };
            var service = new ValidationService<Owner>(owner, true);
            var changed = new List<string>();
            owner.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // The pattern requires a first character of t, T or a digit: "T123" passes and "X123"
            // fails on the next change.
            service.Add(e => new RuleCustomRegex(nameof(Owner.Number), "^(t|T|[0-9])"));
            Assert.True(service.IsValid);
            owner.Number = "X123";
            Assert.False(service.IsValid);
            // Exactly one notification, for Number: checking the rule again raises no further
            // PropertyChanged on the owner.
            Assert.Equal(new[] { "Number" }, changed);
        }

        [Fact]
        public void ConverterInvertsBothWays()
        {
            var converter = new InverseBooleanConverter();
            // The results come back boxed as object, so they are compared to boxed bools.
            Assert.Equal(false, converter.Convert(true, typeof(bool), null, CultureInfo.InvariantCulture));
            Assert.Equal(true, converter.ConvertBack(false, typeof(bool), null, CultureInfo.InvariantCulture));
        }
    }

    public class HybridWebViewRegistryTests
    {
        string received = "unset";
        void First(string data) => received = "first:" + data;
        void Second(string data) => received = "second:" + data;

        [Fact]
        public void ActionsAreRegisteredByNameInvokedAndCleaned()
        {
            var view = new HybridWebView();
            // Actions registered from method groups are found by the method's name, so
            // nameof(First) reaches First.
            view.RegisterAction(First);
            view.RegisterAction(Second);
            view.InvokeAction("x", nameof(First));
            Assert.Equal("first:x", received);
            // The data "undefined" is expected to reach the action as an empty string.
            view.InvokeAction("undefined", nameof(Second));
            Assert.Equal("second:", received);

            Action<string> replacement = d => received = "replaced";
            // The null entry in the list is expected to be skipped, so the count is First, Second
            // and the replacement: 3.
            view.RegisterAction(new List<Action<string>> { replacement, null });
            Assert.Equal(3, view.GetListAction().Count);
            view.RegisterAction(d => received = "again");
            // With "again" added the list is First, Second, replacement, again. Removing First by
            // name makes Second index 0, and index 0 then removes it. Index 9 is past the end and
            // is expected not to throw.
            view.CleanAction(nameof(First));
            view.CleanAction(0);
            view.CleanAction(9);
            Assert.DoesNotContain(view.GetListAction(), a => a.Name == nameof(First) || a.Name == nameof(Second));
        }

        [Fact]
        public void ReadyMessageReachesOnlyTheViewThatSentIt()
        {
            var first = new HybridWebView();
            var second = new HybridWebView();
            var ready = new List<string>();
            first.OnReady += (s, e) => ready.Add("first");
            second.OnReady += (s, e) => ready.Add("second");
            // OnReady is raised only on the view that is the message's sender, so the handlers
            // fire in the order the messages are sent.
            MessagingCenter.Send<HybridWebView, EventArgs>(second, "HybridWebView_OnReady", EventArgs.Empty);
            MessagingCenter.Send<HybridWebView, EventArgs>(first, "HybridWebView_OnReady", EventArgs.Empty);
            Assert.Equal(new[] { "second", "first" }, ready);
        }
    }

    public class TouchHelperTests
    {
        [Fact]
        public void SecondTapRecognizerIsNotAddedAndDisableRemovesOne()
        {
            var view = new BoxView();
            // Calling EnableTouch or EnableDoubleTap again adds no second recognizer, so two
            // remain: one single tap and one double tap.
            view.EnableTouch((s, e) => { });
            view.EnableTouch((s, e) => { });
            view.EnableDoubleTap((s, e) => { });
            view.EnableDoubleTap((s, e) => { });
            Assert.Equal(2, view.GestureRecognizers.Count);
            view.DisableTouch();
            Assert.Single(view.GestureRecognizers);
            // After DisableTouch the recognizer left is the double tap, with two taps required.
            Assert.Equal(2, ((TapGestureRecognizer)view.GestureRecognizers[0]).NumberOfTapsRequired);
            view.DisableDoubleTap();
            Assert.Empty(view.GestureRecognizers);
        }
    }
}
