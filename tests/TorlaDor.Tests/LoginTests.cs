/*
 * Exercises the login form against the test roads server. A good login stores the session's email
 * and returns home without a dialog. Form validation stops empty or malformed input before
 * anything is sent. A refused or unreachable login shows an alert and leaves the user logged out.
 */
using TorlaDor.Components.Pages;
using TorlaDor.Services;

namespace TorlaDor.Tests;

[Collection("app")]
public class LoginTests(RoadsApiServer server)
{
    [Fact]
    public async Task Logging_in_keeps_the_session_and_goes_home()
    {
        using var app = new TestApp(server.Url);
        var page = app.Render<Login>();

        // The email box is found as the input that is not the password field.
        await page.ChangeAsync("input:not([type=password])", TestApp.Email);
        await page.ChangeAsync("input[type=password]", TestApp.Password);
        await page.Find("form").SubmitAsync();

        Assert.Equal("http://localhost/", app.Uri);
        Assert.Equal(TestApp.Email, app.Get<UserSessionService>().GetEmail());
        Assert.Empty(app.Dialogs);
    }

    [Fact]
    public async Task An_empty_or_malformed_email_is_not_sent()
    {
        using var app = new TestApp(server.Url);
        var page = app.Render<Login>();

        await page.Find("form").SubmitAsync();
        Assert.Equal(["Email is required.", "Password is required."], page.FindAll(".validation-message").Select(m => m.TextContent));

        await page.ChangeAsync("input:not([type=password])", "engineer.example.com");
        await page.Find("form").SubmitAsync();
        Assert.Contains("Invalid email format.", page.FindAll(".validation-message").Select(m => m.TextContent));
        Assert.Empty(app.Dialogs);
        // No dialog and no login together show that validation stopped the submit before the
        // server was asked.
        Assert.False(app.Get<UserSessionService>().IsUserLoggedIn());
    }

    [Theory]
    [InlineData(true, "Login Failed\n\nInvalid email or password.")]
    [InlineData(false, "Login Failed\n\nCould not reach the server.")]
    public async Task A_refused_or_failed_login_keeps_the_user_out(bool serverUp, string alert)
    {
        // A wrong password against the live server and any request to the unreachable address must
        // both end in a Login Failed alert, each with its own message.
        using var app = new TestApp(serverUp ? server.Url : TestApp.Unreachable);
        var page = app.Render<Login>();

        await page.ChangeAsync("input:not([type=password])", TestApp.Email);
        await page.ChangeAsync("input[type=password]", "wrong-password");
        await page.Find("form").SubmitAsync();

        Assert.Equal(alert, app.LastDialog);
        Assert.False(app.Get<UserSessionService>().IsUserLoggedIn());
        Assert.Equal("http://localhost/", app.Uri);
    }
}
