/*
 * Drives the exam-group and exam screens through bUnit with their real API clients and checks the
 * rendered markup after each server round-trip. Each test renders a page and waits for its first
 * load. It then clicks, changes inputs and submits forms through Act, so every event runs on the
 * renderer's thread, and waits again for the markup the response produces. Some tests write rows
 * straight into the datarouter database before rendering. One also raises an entity change notice
 * to check that the list reloads with no user action.
 */
using Bunit;
using Junior.Datarouter.Models;
using Junior.Operations.Components.Pages;
using Junior.Settings.Tests;

namespace Junior.Operations.Tests.Pages;

/// <summary>
/// Covers listing, creating and deleting exam groups, and both ways a code is rejected: by the
/// server for a duplicate and on the screen for a blank value.
/// </summary>
public sealed class ExamGroupsTests(SystemFixture system) : ScreenContext(system)
{
    [Fact]
    public void Exam_groups_are_listed_created_and_deleted()
    {
        var cut = Render<ExamGroups>();
        // The count line shows that the initial load finished and found eight groups in the
        // starting data; searching inputs before this wait would race the load.
        cut.WaitForAssertion(() => Assert.Contains("8 csoport", cut.Markup), Wait);

        Act(cut, () => Button(cut, "+ Új csoport").Click());
        // The first form-control input is the code and the second is the name, as the later
        // assertions on "Z1" and "Zéró" show.
        Act(cut, () => cut.FindAll("input.form-control")[0].Change("Z1"));
        Act(cut, () => cut.FindAll("input.form-control")[1].Change("Zéró"));
        // Waits for the bound value to come back in the markup, so the submit sees both fields
        // filled.
        cut.WaitForAssertion(() => Assert.Equal("Zéró", cut.FindAll("input.form-control")[1].GetAttribute("value")), Wait);
        Act(cut, () => cut.Find("form").Submit());
        // A saved group shows its code in a strong tag, and "Mentve." is the saved notice.
        cut.WaitForAssertion(() => Assert.Contains("<strong>Z1</strong>", cut.Markup), Wait);
        Assert.Contains("Mentve.", cut.Markup);

        // Picks the single row containing Z1; the second button in that row deletes it, as the
        // "Törölve: Z1" notice confirms.
        Act(cut, () => cut.FindAll("tr").Single(r => r.TextContent.Contains("Z1")).QuerySelectorAll("button")[1].Click());
        cut.WaitForAssertion(() => Assert.DoesNotContain("<strong>Z1</strong>", cut.Markup), Wait);
        Assert.Contains("Törölve: Z1", cut.Markup);
    }

    [Fact]
    public void A_duplicate_code_shows_the_servers_message_and_a_blank_one_is_refused_before_any_call()
    {
        var cut = Render<ExamGroups>();
        cut.WaitForAssertion(() => Assert.Contains("<strong>H</strong>", cut.Markup), Wait);

        Act(cut, () => Button(cut, "+ Új csoport").Click());
        // Code "A" already exists, so the datarouter refuses it and the screen shows the server's
        // text after the "Hiba mentéskor:" prefix.
        Act(cut, () => cut.FindAll("input.form-control")[0].Change("A"));
        cut.WaitForAssertion(() => Assert.Equal("A", cut.FindAll("input.form-control")[0].GetAttribute("value")), Wait);
        Act(cut, () => cut.Find("form").Submit());
        cut.WaitForAssertion(() => Assert.Contains("Hiba mentéskor: A(z) „A” kód már foglalt.", cut.Markup), Wait);
        // A single space must count as blank, so the required-field message appears instead of
        // another save error.
        Act(cut, () => cut.FindAll("input.form-control")[0].Change(" "));
        cut.WaitForAssertion(() => Assert.Equal(" ", cut.FindAll("input.form-control")[0].GetAttribute("value")), Wait);
        Act(cut, () => cut.Find("form").Submit());
        cut.WaitForAssertion(() => Assert.Contains("A kód megadása kötelező.", cut.Markup), Wait);
        // The earlier server error reads "A(z) „A” kód", so this substring only matches a new
        // server error about the code, which must not appear.
        Assert.DoesNotContain("Hiba mentéskor: A kód", cut.Markup);
    }

}

/// <summary>
/// Each test class gets its own SystemFixture through IClassFixture, so these exams do not mix with
/// other classes' data.
/// </summary>
public sealed class ExamsTests(SystemFixture system) : ScreenContext(system)
{
    [Fact]
    public void Exams_are_created_filtered_and_refreshed_on_changes()
    {
        using (var db = System.Datarouter.Db())
        {
            db.Venues.Add(new Venue { Name = "Fő téri iskola" });
            // This exam sets no Active flag, and the list's active-only filter hides it, which is
            // why the first load shows "Nincs találat.".
            db.Exams.Add(new Exam { ExamDate = new DateTime(2025, 5, 1), LanguageId = 2, Note = "régi" });
            db.SaveChanges();
        }
        var cut = Render<Exams>();
        cut.WaitForAssertion(() => Assert.Contains("Nincs találat.", cut.Markup), Wait);

        Act(cut, () => Button(cut, "+ Új vizsga").Click());
        // The seeded venue appearing proves the form loaded venues from the datarouter.
        cut.WaitForAssertion(() => Assert.Contains("Fő téri iskola", cut.Markup), Wait);
        // Option value 1 is chosen in the first select; the saved row then shows "Angol" for it.
        Act(cut, () => cut.FindAll("select")[0].Change("1"));
        cut.WaitForAssertion(() => Assert.Equal("1", cut.FindAll("select")[0].GetAttribute("value")), Wait);
        Act(cut, () => cut.Find("form").Submit());
        cut.WaitForAssertion(() => Assert.Contains("1 vizsga", cut.Markup), Wait);
        Assert.Contains("Mentve.", cut.Markup);
        Assert.Contains("Angol", cut.Find("tbody").TextContent);

        // Unchecking #activeOnly brings the seeded 2025 exam back, raising the count from 1 to 2.
        Act(cut, () => cut.Find("#activeOnly").Change(false));
        cut.WaitForAssertion(() => Assert.Contains("2 vizsga", cut.Markup), Wait);

        using (var db = System.Datarouter.Db())
        {
            // Added behind the screen's back, so only the notice raised next can make the list
            // show it.
            db.Exams.Add(new Exam { ExamDate = new DateTime(2026, 9, 9), LanguageId = 3, Active = true });
            db.SaveChanges();
        }
        Notice.Raise("Booking");
        cut.WaitForAssertion(() => Assert.Contains("3 vizsga", cut.Markup), Wait);
    }

}

public sealed class ExamDeleteTests(SystemFixture system) : ScreenContext(system)
{
    [Fact]
    public void An_exam_with_bookings_is_not_deleted()
    {
        using (var db = System.Datarouter.Db())
        {
            var exam = new Exam { ExamDate = new DateTime(2026, 10, 10), LanguageId = 1, Active = true, Note = "foglalt" };
            // Booking the exam for a candidate is what makes the delete below fail.
            db.Bookings.Add(new Booking { Exam = exam, Candidate = new Candidate { Name = "Jelentkező" } });
            db.SaveChanges();
        }
        var cut = Render<Exams>();
        cut.WaitForAssertion(() => Assert.Contains("2026.10.10", cut.Markup), Wait);

        // The last button in the exam's row is its delete button.
        Act(cut, () => cut.FindAll("tr").Single(r => r.TextContent.Contains("2026.10.10")).QuerySelectorAll("button").Last().Click());

        cut.WaitForAssertion(() => Assert.Contains("Nem sikerült törölni: A vizsgára már van jelentkezés, ezért nem törölhető.", cut.Markup), Wait);
        // The row is still listed after the refusal.
        Assert.Contains("2026.10.10", cut.Markup);
    }
}
