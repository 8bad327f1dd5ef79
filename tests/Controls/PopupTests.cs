/*
 * Exercises the popup helpers: each case starts a popup, reads the texts of the top popup, taps a
 * button by its label and then awaits the answer. Popups with buttons answer the tapped button's
 * index or paired value, Ok/Cancel and Yes/No popups answer a bool, and a popup hidden without a
 * tap answers -1 or false. The popup stack has to return to empty so that the next popup becomes
 * the top one.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using ObviVik.Controls;
using ObviVik.Controls.Extensions;
using ObviVik.Controls.Pages.Popups;
using ObviVik.Controls.ViewModels.Popups;
using Rg.Plugins.Popup.Services;
using Xunit;
using static Tests.Controls.Person;

namespace Tests.Controls
{
    [Collection("Forms")]
    public class PopupTests
    {
        [Fact]
        public async Task PopupsWithButtonsAnswerTheTappedOne()
        {
            TestStartup.Start();

            // Buttons given as plain strings answer their zero-based position: tapping the second
            // label, b, yields 1.
            var index = PopupExtensions.ShowPopupWithButtons("Titre", "Message", "a", "b", "c");
            Assert.Equal("Titre|Message|a|b|c", TopPopup.Texts());
            Tap("b");
            Assert.Equal(1, await index);
            Assert.Empty(PopupNavigation.Instance.PopupStack);

            // Buttons given as label and value pairs answer the value of the tapped one, here 2.5
            // for deux.
            var value = PopupExtensions.ShowPopupWithButtons("t", "m", ("un", 1.5), ("deux", 2.5));
            Tap("deux");
            Assert.Equal(2.5, await value);

            var ok = PopupExtensions.ShowOkCancelPopup("t", "m");
            Tap("Ok");
            Assert.True(await ok);

            var cancel = PopupExtensions.ShowOkCancelPopup("t", "m");
            Tap("Annuler");
            Assert.False(await cancel);

            var yes = PopupExtensions.ShowYesNoPopup("t", "m");
            // The Yes/No popup lists Non before Oui.
            Assert.Equal("t|m|Non|Oui", TopPopup.Texts());
            Tap("Oui");
            Assert.True(await yes);

            // a waiting popup stays open on a background tap and answers the button tapped then
            var background = PopupExtensions.ShowPopupWithButtons("t", "m", ("a", "A"), ("b", "B"));
            await TopPopup.SendBackgroundClicked();
            Assert.False(background.IsCompleted);
            Tap("b");
            Assert.Equal("B", await background);

            // hidden without a tap: -1 and false
            var hidden = PopupExtensions.ShowPopupWithButtons("t", "m", "a");
            await ((ClassicPopupViewModel)TopPopup.BindingContext).Hide();
            Assert.Equal(-1, await hidden);
            var hiddenOk = PopupExtensions.ShowOkCancelPopup("t", "m");
            await ((ClassicPopupViewModel)TopPopup.BindingContext).Hide();
            Assert.False(await hiddenOk);
            Assert.Empty(PopupNavigation.Instance.PopupStack);
        }

        [Fact]
        public async Task MessagePopupsShowAndCloseOnTheirButtonOrOnTheBackground()
        {
            TestStartup.Start();

            // Awaiting a message popup returns once it is shown, so the popup is still on the
            // stack for the text check and the tap.
            await "Oups".ShowErrorPopup();
            Assert.Equal("Erreur|Oups|Ok", TopPopup.Texts());
            Tap("Ok");
            Assert.Empty(PopupNavigation.Instance.PopupStack);

            await "Bien".ShowMessagePopup("Titre");
            Assert.Equal("Titre|Bien|Ok", TopPopup.Texts());
            // Unlike the waiting popup with buttons, a message popup closes on a background tap.
            await TopPopup.SendBackgroundClicked();
            Assert.Empty(PopupNavigation.Instance.PopupStack);

            await this.ShowNotImplemented();
            Assert.Equal("La prochaine fois|Cette fonctionnalité n'est pas encore disponible|Ok", TopPopup.Texts());
            Tap("Ok");

            // With waitForResult, the task stays pending until Ok is tapped.
            var waited = "Info".ShowMessagePopup(waitForResult: true);
            Assert.False(waited.IsCompleted);
            Tap("Ok");
            await waited;

            // HideIfCreated must do nothing while the lazy value is unbuilt. Once Show has created
            // and opened the popup, the second call must hide it, because the later checks expect
            // only the ClassicPopup page on the stack.
            var lazy = new Lazy<ClassicPopupViewModel>(() => BaseStartup.Services.GetService<ClassicPopupViewModel>());
            await lazy.HideIfCreated();
            await lazy.Value.Show();
            Assert.Single(PopupNavigation.Instance.PopupStack);
            await lazy.HideIfCreated();

            // A popup page can also be shown and hidden directly, and it is the top popup in
            // between.
            var page = new ClassicPopup();
            await page.Show();
            Assert.Same(page, TopPopup);
            await page.Hide();
            Assert.Empty(PopupNavigation.Instance.PopupStack);
        }

        [Fact]
        public async Task YesNoPopupAnswersTheTappedButtonAndFalseWhenHiddenWithoutATap()
        {
            TestStartup.Start();
            // The same Yes/No view model is reused for three rounds; each ShowAndWaitForResult
            // opens it again with the same title and message.
            var popup = BaseStartup.Services.GetService<YesNoPopupViewModel>();
            popup.Title = "Question";
            popup.Message = "Sûr ?";

            var answer = popup.ShowAndWaitForResult();
            Assert.Equal("Question|Sûr ?|Non|Oui", TopPopup.Texts());
            Tap("Oui");
            Assert.True(await answer);

            answer = popup.ShowAndWaitForResult();
            Tap("Non");
            Assert.False(await answer);

            // Hiding through the view model without a tap completes the pending answer with false.
            answer = popup.ShowAndWaitForResult();
            await popup.Hide();
            Assert.False(await answer);
            Assert.Empty(PopupNavigation.Instance.PopupStack);
        }
    }
}
