/*
 * Integration tests that drive the assessment HTTP endpoints end to end: papers, the question
 * bank, templates, sittings, candidates, the candidate's attempt, live monitoring, marking
 * results, PDF and Word exports, and public verification. Every test shares one AssessApp fixture
 * through the xUnit collection, which provides the owner and platform clients, a published paper
 * and open sitting, seat codes, and an already marked attempt with its token. Tests that read that
 * marked attempt only read it. Tests that change state create their own paper, sitting or
 * candidate, so the shared results stay as the fixture left them. Responses are parsed into
 * JsonElement and checked by property name, so a renamed JSON field fails here first.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using ClosedXML.Excel;
using Microsoft.EntityFrameworkCore;
using static RennoRex.Tests.SchoolApp;

namespace RennoRex.Tests.Assess;

/// <summary>
/// Papers, sittings, the candidate's attempt, marking and results in Renvovex Assess, on the exam the
/// fixture ran (<see cref="AssessApp"/>).
/// </summary>
[Collection(AssessCollection.Name)]
public class AssessExamTests(AssessApp app)
{
    /// <summary>
    /// Picks the one element of a JSON array whose string property equals the value; Single throws
    /// if there is no match or more than one, so a duplicate name or id in a response also fails
    /// the test.
    /// </summary>
    private static JsonElement Find(JsonElement array, string property, string value) =>
        array.EnumerateArray().Single(e => e.GetProperty(property).GetString() == value);

    [Fact]
    public async Task Exam_marks_a_wrong_answer_and_a_hand_marked_essay_and_the_candidate_passes()
    {
        // The results row and the attempt detail both come from the fixture's marked attempt, so
        // these figures rely on the fixture's answers and its essay mark of 3.
        var results = await ReadAsync(await app.Owner.GetAsync($"/assess/sittings/{app.SittingId}/results"));
        var kofi = Find(results.GetProperty("rows"), "name", "Kofi Mensah");
        // 2 + 0 (True/False wrong) + 2 + 2 + 1 = 7 marked by the program, and 3 of 5 for the essay.
        Assert.Equal(10m, kofi.GetProperty("score").GetDecimal());
        // The maximum is 13, the sum of the six question marks: 2, 1, 2, 2, 1 and 5.
        Assert.Equal(13m, kofi.GetProperty("maxScore").GetDecimal());
        // Percent is score over maximum rounded to one decimal: 10 / 13 = 0.76923, which gives
        // 76.9.
        Assert.Equal(76.9m, kofi.GetProperty("percent").GetDecimal());
        // No answers are left to mark because the fixture has already hand-marked the essay, which
        // is the only part the program cannot score.
        Assert.Equal(0, kofi.GetProperty("pendingMarking").GetInt32());
        // The pass mark of 50 is what makes 76.9 a pass in the public check at the end of this
        // test.
        Assert.Equal(50, results.GetProperty("certificatePassMark").GetInt32());

        var attempt = await ReadAsync(await app.Owner.GetAsync($"/assess/sittings/{app.SittingId}/results/attempts/{app.KofiAttemptId}"));
        var answers = attempt.GetProperty("answers");
        var trueFalse = Find(answers, "type", "TrueFalse");
        Assert.Equal(0m, trueFalse.GetProperty("awarded").GetDecimal());
        // The wrong true/false answer gets 0, and the response still shows the correct answer so
        // the organiser can see what was expected.
        Assert.Equal("True", trueFalse.GetProperty("correctAnswer").GetString());
        Assert.Equal(2m, Find(answers, "type", "ShortAnswer").GetProperty("awarded").GetDecimal());
        var essay = Find(answers, "type", "Essay");
        Assert.Equal(3m, essay.GetProperty("awarded").GetDecimal());
        Assert.Equal(AssessApp.EssayFeedback, essay.GetProperty("feedback").GetString());

        // The share endpoint is fetched with a separate client from NewClient instead of the
        // owner's, because it sits under the public path.
        var share = await ReadAsync(await app.NewClient().GetAsync($"/public/assess/result/{app.KofiAttemptId}"));
        Assert.True(share.GetProperty("passed").GetBoolean());
    }

    [Fact]
    public async Task Paper_with_six_question_types_keeps_its_answers_and_total()
    {
        // Reads the fixture's paper back, to check that each question type keeps its answer data
        // after it is saved.
        var paper = await ReadAsync(await app.Owner.GetAsync($"/assess/papers/{app.PaperId}"));

        Assert.Equal(13m, paper.GetProperty("totalMarks").GetDecimal());
        var questions = paper.GetProperty("questions");
        // The type order matches the fixture's question list, so the paper must keep the questions
        // in the order they were written.
        Assert.Equal(["MultipleChoice", "TrueFalse", "ShortAnswer", "Checkboxes", "Number", "Essay"],
            questions.EnumerateArray().Select(q => q.GetProperty("type").GetString()));
        Assert.Equal(1, Find(questions, "type", "MultipleChoice").GetProperty("correctOptionIndex").GetInt32());
        Assert.Equal("Au", Find(questions, "type", "ShortAnswer").GetProperty("acceptedAnswers")[0].GetString());
        // Checkboxes store a set of correct indexes, here 0 and 2, instead of one index, and they
        // come back in that order.
        Assert.Equal([0, 2], Find(questions, "type", "Checkboxes").GetProperty("correctIndexes").EnumerateArray().Select(i => i.GetInt32()));
        Assert.Equal(56m, Find(questions, "type", "Number").GetProperty("numberAnswer").GetDecimal());
    }

    [Fact]
    public async Task Paper_edits_need_the_latest_revision_and_publishing_keeps_a_version()
    {
        // Creates a new paper from the first two fixture questions, so the fixture paper itself is
        // not changed.
        var paper = await ReadAsync(await app.Owner.PostAsJsonAsync("/assess/papers", new { Title = "Quick quiz", Questions = AssessApp.ExamQuestions.Take(2) }));
        var id = paper.GetProperty("id").GetGuid();
        // ExpectedRevision carries the revision the client last read. The server accepts the save
        // only if that revision is still the current one.
        var edit = new { Title = "Quick quiz (final)", Questions = AssessApp.ExamQuestions.Take(3), ExpectedRevision = paper.GetProperty("revision").GetInt32() };

        var saved = await ReadAsync(await app.Owner.PutAsJsonAsync($"/assess/papers/{id}", edit));
        // One successful save moves the revision up to 1.
        Assert.Equal(1, saved.GetProperty("revision").GetInt32());
        // The total is recalculated from the three questions now on the paper: 2 + 1 + 2 = 5.
        Assert.Equal(5m, saved.GetProperty("totalMarks").GetDecimal());
        // A second save from the same (now stale) revision is refused.
        Assert.Equal(HttpStatusCode.Conflict, (await app.Owner.PutAsJsonAsync($"/assess/papers/{id}", edit)).StatusCode);

        // Publishing records a version. The versions list has exactly one entry, and it holds the
        // edited title and all three questions.
        Assert.True((await ReadAsync(await app.Owner.PostAsync($"/assess/papers/{id}/publish", null))).GetProperty("isPublished").GetBoolean());
        var version = Assert.Single((await ReadAsync(await app.Owner.GetAsync($"/assess/papers/{id}/versions"))).EnumerateArray());
        Assert.Equal("Quick quiz (final)", version.GetProperty("title").GetString());
        Assert.Equal(3, version.GetProperty("questionCount").GetInt32());
    }

    [Fact]
    public async Task Paper_exports_to_word_and_an_answer_key_and_is_duplicated_archived_and_restored()
    {
        // The answers=true query asks for the answer key form of the PDF, so the key must show the
        // accepted short answer and the numeric answer.
        var key = await AssessApp.PdfTextAsync(await app.Owner.GetAsync($"/assess/papers/{app.PaperId}/pdf?answers=true"));
        Assert.Contains("ANSWER KEY", key);
        Assert.Contains("Au", key);
        Assert.Contains("56", key);
        // A .docx file is a zip archive, and its body text is kept in the word/document.xml entry,
        // which is why the test reads that entry directly.
        var word = await app.Owner.GetAsync($"/assess/papers/{app.PaperId}/docx");
        using (var docx = new System.IO.Compression.ZipArchive(await word.Content.ReadAsStreamAsync()))
        using (var reader = new StreamReader(docx.GetEntry("word/document.xml")!.Open()))
            Assert.Contains("Explain photosynthesis.", await reader.ReadToEndAsync());

        // The copy is archived, unarchived and archived again through the bulk endpoint. The
        // fixture paper itself stays active for the other tests.
        var copy = (await ReadAsync(await app.Owner.PostAsync($"/assess/papers/{app.PaperId}/duplicate", null))).GetProperty("id").GetGuid();
        Assert.True((await ReadAsync(await app.Owner.PostAsync($"/assess/papers/{copy}/archive", null))).GetProperty("isArchived").GetBoolean());
        Assert.False((await ReadAsync(await app.Owner.PostAsync($"/assess/papers/{copy}/unarchive", null))).GetProperty("isArchived").GetBoolean());
        // The bulk endpoint reports a result for each id, so one id gives one entry in results.
        var bulk = await ReadAsync(await app.Owner.PostAsJsonAsync("/assess/papers/bulk", new { Action = "archive", Ids = new[] { copy } }));
        Assert.True(bulk.GetProperty("results")[0].GetProperty("succeeded").GetBoolean());

        var list = await ReadAsync(await app.Owner.GetAsync("/assess/papers"));
        var listed = Find(list.GetProperty("papers"), "id", copy.ToString());
        Assert.True(listed.GetProperty("isArchived").GetBoolean());
        // The list shows the copy archived and with all six questions, so duplicating carries
        // every question over.
        Assert.Equal(6, listed.GetProperty("questionCount").GetInt32());
    }

    [Fact]
    public async Task Questions_are_read_from_the_excel_template_and_a_word_file()
    {
        var template = await app.Owner.GetAsync("/assess/papers/import/template");
        var bytes = await template.Content.ReadAsByteArrayAsync();
        // Opening the downloaded template with ClosedXML proves the bytes form a readable workbook
        // with at least one sheet.
        using (var book = new XLWorkbook(new MemoryStream(bytes)))
            Assert.NotEmpty(book.Worksheets);

        // The same template bytes are sent back to the extract endpoint, which returns plain text;
        // the "Answer:" marker shows answer lines are written into that text.
        var fromExcel = await ReadAsync(await app.Owner.PostAsync("/assess/papers/import/extract", File("questions.xlsx", bytes)));
        Assert.Contains("Answer:", fromExcel.GetProperty("text").GetString());

        // The Word export of the fixture paper is used as the import file, so this also checks
        // that exported questions come back as numbered text.
        var word = await (await app.Owner.GetAsync($"/assess/papers/{app.PaperId}/docx")).Content.ReadAsByteArrayAsync();
        var fromWord = await ReadAsync(await app.Owner.PostAsync("/assess/papers/import/extract", File("science.docx", word)));
        Assert.Contains("1. Which planet is red?", fromWord.GetProperty("text").GetString());
        // The truncated flag is false, meaning the whole document fit within whatever limit the
        // extract endpoint applies.
        Assert.False(fromWord.GetProperty("truncated").GetBoolean());
    }

    /// <summary>
    /// Builds a multipart body with one file part named "file", the form field the extract endpoint
    /// reads, under the given file name.
    /// </summary>
    private static MultipartFormDataContent File(string name, byte[] bytes) => new() { { new ByteArrayContent(bytes), "file", name } };

    [Fact]
    public async Task AI_drafts_questions_from_a_brief_and_spends_one_credit()
    {
        (await app.Platform.PutAsJsonAsync("/platform/app-information", new { Key = "AssessQuestionImportEnabled", Value = "true" })).EnsureSuccessStatusCode();
        // The credit count in before.left is the baseline for the single credit the generation
        // should spend.
        var before = await ReadAsync(await app.Owner.GetAsync("/assess/papers/import/ai"));
        Assert.True(before.GetProperty("available").GetBoolean());

        // The run's Tag makes the topic unique, so the reply left for this topic cannot match a
        // request from another run.
        var topic = "Photosynthesis " + app.Tag;
        await Outside.LeaveAiReplyAsync("Topic: " + topic, JsonSerializer.Serialize(new
        {
            questions = new object[]
            {
                new { type = "MultipleChoice", text = "Which gas do plants take in?", marks = 1, options = new[] { "Oxygen", "Carbon dioxide", "Helium" }, correctIndex = 1 },
                new { type = "TrueFalse", text = "Leaves are green because of chlorophyll.", options = new[] { "True", "False" }, correctIndex = 0 },
            },
            notes = new[] { "Kept to the basics." },
        }));
        // The generate endpoint streams server-sent events, and the test reads the whole body once
        // the stream has ended.
        var stream = await app.Owner.PostAsJsonAsync("/assess/papers/import/ai/generate", new { Topic = topic, Level = "JHS", Count = 2 });
        // Events are separated by a blank line. Each event here is taken as an "event: name" line
        // followed by one "data: json" line, and the slice after each prefix gives the name and
        // the JSON payload.
        var events = (await stream.Content.ReadAsStringAsync()).Split("\n\n", StringSplitOptions.RemoveEmptyEntries)
            .Select(e => (Name: e.Split('\n')[0]["event: ".Length..], Data: JsonDocument.Parse(e.Split('\n')[1]["data: ".Length..]).RootElement))
            .ToList();

        var questions = events.Where(e => e.Name == "question").Select(e => e.Data.GetProperty("question")).ToList();
        Assert.Equal(["Which gas do plants take in?", "Leaves are green because of chlorophyll."], questions.Select(q => q.GetProperty("text").GetString()));
        // The reply's correctIndex of 1 comes back as correctOptionIndex, so the generated
        // question uses the same shape as a saved paper question.
        Assert.Equal(1, questions[0].GetProperty("correctOptionIndex").GetInt32());
        Assert.Contains(events, e => e.Name == "note" && e.Data.GetProperty("message").GetString() == "Kept to the basics.");
        // The done event reports the credits left. One generation of two questions costs exactly
        // one credit.
        var left = events.Single(e => e.Name == "done").Data.GetProperty("left").GetInt32();
        Assert.Equal(before.GetProperty("left").GetInt32() - 1, left);
    }

    [Fact]
    public async Task Question_bank_keeps_finds_and_deletes_a_question()
    {
        // Saves the fixture's first question (the planet multiple-choice one) to the bank, so the
        // search for "planet" finds it.
        var saved = await ReadAsync(await app.Owner.PostAsJsonAsync("/assess/question-bank", new { Kind = "Quiz", Question = AssessApp.ExamQuestions[0] }));
        var found = await ReadAsync(await app.Owner.GetAsync("/assess/question-bank?search=planet"));
        // Single expects exactly one match, which holds only while no other bank entry contains
        // "planet".
        var kept = Assert.Single(found.GetProperty("questions").EnumerateArray());
        Assert.Equal(["Venus", "Mars", "Jupiter"], kept.GetProperty("question").GetProperty("options").EnumerateArray().Select(o => o.GetString()));

        // Deleting returns 204, and the same search then returns nothing, showing the entry is
        // gone and not just hidden from one view.
        Assert.Equal(HttpStatusCode.NoContent, (await app.Owner.DeleteAsync($"/assess/question-bank/{saved.GetProperty("id")}")).StatusCode);
        Assert.Empty((await ReadAsync(await app.Owner.GetAsync("/assess/question-bank?search=planet"))).GetProperty("questions").EnumerateArray());
    }

    [Fact]
    public async Task Template_saved_from_a_paper_makes_a_new_paper_and_is_deleted()
    {
        // A template made from the fixture paper copies all six questions, and using it gives a
        // new paper with the same 13-mark total.
        var template = await ReadAsync(await app.Owner.PostAsJsonAsync($"/assess/templates/from-form/{app.PaperId}", new { Name = "Science template" }));
        Assert.Equal(6, template.GetProperty("questionCount").GetInt32());
        var templates = (await ReadAsync(await app.Owner.GetAsync("/assess/templates"))).GetProperty("templates");
        Assert.Contains(templates.EnumerateArray(), t => t.GetProperty("id").GetString() == template.GetProperty("id").GetString());

        var paper = await ReadAsync(await app.Owner.PostAsJsonAsync("/assess/templates/use", new { TemplateId = template.GetProperty("id").GetString(), Title = "Science, again" }));
        Assert.Equal("Science, again", paper.GetProperty("title").GetString());
        Assert.Equal(13m, paper.GetProperty("totalMarks").GetDecimal());

        Assert.Equal(HttpStatusCode.NoContent, (await app.Owner.DeleteAsync($"/assess/templates/{template.GetProperty("id")}")).StatusCode);
        Assert.DoesNotContain((await ReadAsync(await app.Owner.GetAsync("/assess/templates"))).GetProperty("templates").EnumerateArray(),
            t => t.GetProperty("id").GetString() == template.GetProperty("id").GetString());
    }

    [Fact]
    public async Task Sitting_is_created_as_a_draft_with_its_links()
    {
        // A new sitting is always a draft. Its slug comes from the title in lower case with spaces
        // turned into hyphens, and its link ends with the organisation slug and then the sitting
        // slug.
        var sitting = await ReadAsync(await app.Owner.PostAsJsonAsync("/assess/sittings", new { Title = "Mock exam", app.PaperId, DurationMinutes = 45 }));

        Assert.Equal("Draft", sitting.GetProperty("status").GetString());
        Assert.Equal("mock-exam", sitting.GetProperty("slug").GetString());
        Assert.EndsWith($"/{app.OrgSlug}/mock-exam", sitting.GetProperty("link").GetString());
        Assert.Equal(6, sitting.GetProperty("paperQuestionCount").GetInt32());
        var listed = (await ReadAsync(await app.Owner.GetAsync("/assess/sittings"))).GetProperty("sittings");
        // The duration of 45 minutes given at creation also appears in the sittings list.
        Assert.Equal(45, Find(listed, "id", sitting.GetProperty("id").GetString()!).GetProperty("durationMinutes").GetInt32());

        // A long title is cut to a 50-character address; further sittings of that title each get one of their own.
        var slugs = new List<string>();
        // All three requests use the same long title, made unique to this run by the Tag. The
        // slugs must still differ, so each later one gets its own address.
        for (var i = 0; i < 3; i++)
            slugs.Add((await ReadAsync(await app.Owner.PostAsJsonAsync("/assess/sittings", new { Title = $"Integrated science end of year examination {app.Tag} for form two", app.PaperId }))).GetProperty("slug").GetString()!);
        Assert.Equal(3, slugs.Distinct().Count());
    }

    [Fact]
    public async Task Candidates_are_listed_generated_edited_and_removed()
    {
        // The sitting is created only to hold candidates, so the fixture sitting's seats stay
        // unchanged.
        var sitting = (await ReadAsync(await app.Owner.PostAsJsonAsync("/assess/sittings", new { Title = "Practice round", app.PaperId }))).GetProperty("id");
        var path = $"/assess/sittings/{sitting}/candidates";

        // Three named candidates are added first, and generate then adds two more seats on top of
        // them.
        await ReadAsync(await app.Owner.PostAsJsonAsync(path, new { Candidates = new[] { new { Name = "Ama" }, new { Name = "Kwesi" }, new { Name = "Efua" } } }));
        var generated = await ReadAsync(await app.Owner.PostAsJsonAsync(path + "/generate", new { Count = 2 }));
        var seats = generated.GetProperty("candidates").EnumerateArray().ToList();
        // There are five seats in total, each with a different seat code. The generated ones have
        // a JSON null name.
        Assert.Equal(5, seats.Count);
        Assert.Equal(5, seats.Select(s => s.GetProperty("seatCode").GetString()).Distinct().Count());
        var unnamed = seats.Where(s => s.GetProperty("name").ValueKind == JsonValueKind.Null).ToList();
        Assert.Equal(2, unnamed.Count);

        // One generated seat is renamed and the other removed. The delete response returns the
        // list that remains.
        await ReadAsync(await app.Owner.PutAsJsonAsync($"{path}/{unnamed[0].GetProperty("id")}", new { Name = "Adjoa" }));
        var left = await ReadAsync(await app.Owner.DeleteAsync($"{path}/{unnamed[1].GetProperty("id")}"));

        // Sorting the names makes the check independent of the order the server returns them in:
        // four names, with the generated seat now called Adjoa.
        Assert.Equal(["Adjoa", "Ama", "Efua", "Kwesi"], left.GetProperty("candidates").EnumerateArray().Select(c => c.GetProperty("name").GetString()).Order());
        Assert.Equal(4, (await ReadAsync(await app.Owner.GetAsync(path))).GetProperty("candidates").GetArrayLength());
    }

    [Fact]
    public async Task Published_sitting_shows_its_information_and_checks_seat_codes()
    {
        var visitor = app.NewClient();
        // The slug link and the short link must both reach the same open fixture sitting, which
        // has six questions worth 13 marks.
        var bySlug = await ReadAsync(await visitor.GetAsync($"/assess/sit/{app.OrgSlug}/{app.Sitting.GetProperty("slug").GetString()}"));
        var byShort = await ReadAsync(await visitor.GetAsync($"/assess/sit/s/{app.SittingShortId}"));
        Assert.Equal("Term 1 science", bySlug.GetProperty("title").GetString());
        Assert.Equal("Open", byShort.GetProperty("status").GetString());
        Assert.Equal(6, byShort.GetProperty("questionCount").GetInt32());
        Assert.Equal(13m, byShort.GetProperty("totalMarks").GetDecimal());

        // Tries every four-digit code from 0000 upwards and takes the first one the fixture has
        // not issued, so the wrong code is never a real seat. A code that matches no seat is
        // answered with 403.
        var wrong = await visitor.PostAsJsonAsync($"/assess/sit/s/{app.SittingShortId}/check", new { Code = Enumerable.Range(0, 10000).Select(i => i.ToString("D4")).First(c => !app.Seats.ContainsValue(c)) });
        Assert.Equal(HttpStatusCode.Forbidden, wrong.StatusCode);
        var kofi = await ReadAsync(await visitor.PostAsJsonAsync($"/assess/sit/s/{app.SittingShortId}/check", new { Code = app.Seats["Kofi Mensah"] }));
        Assert.Equal("Kofi Mensah", kofi.GetProperty("greetingName").GetString());
        // A correct code returns the candidate's greeting name. Submitted is true because the
        // fixture has already handed in this candidate's attempt.
        Assert.True(kofi.GetProperty("submitted").GetBoolean());
    }

    [Fact]
    public async Task Candidate_saves_answers_reports_leaving_the_tab_and_submits()
    {
        // Each attempt test enters as its own fixture candidate, so progress in one test does not
        // affect another.
        var abena = await app.EnterAsync("Abena Asante");
        var state = await ReadAsync(await abena.GetAsync("/assess/attempt?tab=tab-1"));
        Assert.Equal("InProgress", state.GetProperty("state").GetString());
        Assert.Equal(6, state.GetProperty("questions").GetArrayLength());
        // 1800 seconds is the 30-minute time limit of the fixture sitting.
        Assert.Equal(1800, state.GetProperty("totalSeconds").GetInt32());

        // Saves one answer mid-attempt: option 0 on the multiple-choice question, which is a wrong
        // choice because the correct index is 1.
        await ReadAsync(await abena.PutAsJsonAsync("/assess/attempt/answers", new
        {
            TabId = "tab-1", Answers = new[] { new { QuestionId = app.Questions["MultipleChoice"], SelectedOptionIndex = 0 } },
        }));
        // A TabHidden event counts as one tab switch, and the count appears in the next state
        // read.
        await ReadAsync(await abena.PostAsJsonAsync("/assess/attempt/events", new { Type = "TabHidden", TabId = "tab-1" }));
        state = await ReadAsync(await abena.GetAsync("/assess/attempt?tab=tab-1"));
        Assert.Equal(1, state.GetProperty("tabSwitches").GetInt32());
        Assert.Equal(0, Assert.Single(state.GetProperty("answers").EnumerateArray()).GetProperty("selectedOptionIndex").GetInt32());

        // The submit sends only the number answer. The saved multiple-choice answer is kept too,
        // since the score counts answers from both requests.
        var submitted = await ReadAsync(await abena.PostAsJsonAsync("/assess/attempt/submit", new
        {
            TabId = "tab-1", Answers = new[] { new { QuestionId = app.Questions["Number"], Text = "56" } },
        }));
        Assert.Equal("Submitted", submitted.GetProperty("state").GetString());
        var result = submitted.GetProperty("result");
        // Only the number answer is right: 1 mark of 13 is 7.69 percent, which rounds to 7.7.
        Assert.Equal(1m, result.GetProperty("score").GetDecimal());
        Assert.Equal(7.7m, result.GetProperty("percent").GetDecimal());
    }

    [Fact]
    public async Task Live_monitor_gives_a_candidate_more_time_and_ends_the_paper()
    {
        var yaw = await app.EnterAsync("Yaw Boateng");
        // The deadline the candidate sees is the baseline for the extension.
        var deadline = (await ReadAsync(await yaw.GetAsync("/assess/attempt?tab=tab-1"))).GetProperty("deadlineAt").GetDateTimeOffset();
        var live = await ReadAsync(await app.Owner.GetAsync($"/assess/sittings/{app.SittingId}/live"));
        var attempt = Find(live.GetProperty("attempts"), "name", "Yaw Boateng");
        Assert.Equal("InProgress", attempt.GetProperty("state").GetString());

        var extended = await ReadAsync(await app.Owner.PostAsJsonAsync($"/assess/sittings/{app.SittingId}/live/attempts/{attempt.GetProperty("id")}/extend", new { Minutes = 10 }));
        // Ten extra minutes move the attempt's clock end, and the candidate's own state shows the
        // same new deadline, so both views read one value.
        Assert.Equal(deadline.AddMinutes(10), extended.GetProperty("clockEndsAt").GetDateTimeOffset());
        Assert.Equal(deadline.AddMinutes(10), (await ReadAsync(await yaw.GetAsync("/assess/attempt?tab=tab-1"))).GetProperty("deadlineAt").GetDateTimeOffset());

        // A staff submit returns 204 and closes the attempt. The candidate then sees it as
        // submitted, with the reason EndedByStaff.
        Assert.Equal(HttpStatusCode.NoContent, (await app.Owner.PostAsync($"/assess/sittings/{app.SittingId}/live/attempts/{attempt.GetProperty("id")}/submit", null)).StatusCode);
        var ended = await ReadAsync(await yaw.GetAsync("/assess/attempt?tab=tab-1"));
        Assert.Equal("Submitted", ended.GetProperty("state").GetString());
        Assert.Equal("EndedByStaff", ended.GetProperty("submitReason").GetString());
    }

    [Fact]
    public async Task Candidate_sees_the_marked_result_and_downloads_result_and_certificate()
    {
        var kofi = app.NewClient();
        // The X-Attempt-Token header lets this client act as the fixture's marked candidate
        // without entering a code again.
        kofi.DefaultRequestHeaders.Add("X-Attempt-Token", app.KofiToken);

        var result = (await ReadAsync(await kofi.GetAsync("/assess/attempt?tab=tab-1"))).GetProperty("result");
        Assert.Equal(10m, result.GetProperty("score").GetDecimal());
        Assert.Equal(76.9m, result.GetProperty("percent").GetDecimal());
        // The certificate is available because 76.9 is above the pass mark of 50.
        Assert.True(result.GetProperty("certificateAvailable").GetBoolean());
        Assert.Equal(AssessApp.EssayFeedback, Find(result.GetProperty("review"), "type", "Essay").GetProperty("feedback").GetString());

        var pdf = await AssessApp.PdfTextAsync(await kofi.GetAsync("/assess/attempt/result.pdf"));
        Assert.Contains("Kofi Mensah", pdf);
        Assert.Contains("76.9", pdf);
        var certificate = await AssessApp.PdfTextAsync(await kofi.GetAsync("/assess/attempt/certificate.pdf"));
        // The certificate wording includes the sitting title and the percent to one decimal.
        Assert.Contains("has successfully passed Term 1 science with a score of 76.9%", certificate);
    }

    [Fact]
    public async Task Organiser_downloads_the_results_an_attempt_and_a_certificate()
    {
        var path = $"/assess/sittings/{app.SittingId}/results";
        var results = await AssessApp.PdfTextAsync(await app.Owner.GetAsync(path + "/pdf"));
        Assert.Contains("Kofi Mensah", results);
        Assert.Contains("76.9", results);

        var attempt = await AssessApp.PdfTextAsync(await app.Owner.GetAsync($"{path}/attempts/{app.KofiAttemptId}/pdf"));
        Assert.Contains("Explain photosynthesis.", attempt);
        Assert.Contains("Kofi Mensah", attempt);
        // 10 of the 13 marks: the true/false answer wrong, the essay marked 3 of 5.
        Assert.Contains("10 of 13", attempt);
        Assert.Contains("0 of 1", attempt);
        Assert.Contains("3 of 5", attempt);

        var certificate = await AssessApp.PdfTextAsync(await app.Owner.GetAsync($"{path}/attempts/{app.KofiAttemptId}/certificate"));
        Assert.Contains("Kofi Mensah", certificate);
        // The certificate number is "AS-" followed by the first eight characters of the attempt
        // id, upper-cased.
        Assert.Contains($"AS-{app.KofiAttemptId.ToString()[..8].ToUpperInvariant()}", certificate);
    }

    [Fact]
    public async Task Result_and_certificate_are_verified_publicly()
    {
        var visitor = app.NewClient();
        var share = await ReadAsync(await visitor.GetAsync($"/public/assess/result/{app.KofiAttemptId}"));
        Assert.True(share.GetProperty("found").GetBoolean());
        Assert.Equal(10m, share.GetProperty("score").GetDecimal());
        Assert.Equal(76.9m, share.GetProperty("percent").GetDecimal());

        // The verify endpoint returns the percent as a formatted string with a percent sign, while
        // the share endpoint returns it as a number.
        var verified = await ReadAsync(await visitor.GetAsync($"/public/assess/verify/{app.KofiAttemptId}"));
        Assert.Equal("Kofi Mensah", verified.GetProperty("candidateName").GetString());
        Assert.Equal("76.9%", verified.GetProperty("percent").GetString());
        Assert.Equal("Term 1 science", verified.GetProperty("sittingTitle").GetString());
    }

    [Fact]
    public async Task Retake_lets_a_candidate_sit_again()
    {
        var esi = await app.EnterAsync("Esi Owusu");
        // Submitting with no answers is enough to create a finished attempt for the retake to
        // clear.
        await ReadAsync(await esi.PostAsJsonAsync("/assess/attempt/submit", new { TabId = "tab-1" }));
        var results = await ReadAsync(await app.Owner.GetAsync($"/assess/sittings/{app.SittingId}/results"));
        var attempt = Find(results.GetProperty("rows"), "name", "Esi Owusu").GetProperty("attemptId");

        // The retake returns 204 and clears the candidate's attempt. The seat check then reports
        // no attempt, and entering again starts a new one in progress.
        Assert.Equal(HttpStatusCode.NoContent, (await app.Owner.PostAsync($"/assess/sittings/{app.SittingId}/results/attempts/{attempt}/retake", null)).StatusCode);

        var check = await ReadAsync(await app.NewClient().PostAsJsonAsync($"/assess/sit/s/{app.SittingShortId}/check", new { Code = app.Seats["Esi Owusu"] }));
        Assert.False(check.GetProperty("hasAttempt").GetBoolean());
        var again = await app.EnterAsync("Esi Owusu");
        Assert.Equal("InProgress", (await ReadAsync(await again.GetAsync("/assess/attempt?tab=tab-1"))).GetProperty("state").GetString());
    }

    [Fact]
    public async Task Candidate_attaches_a_file_and_the_organiser_opens_it()
    {
        // A paper with only a file-upload question is built here, because the fixture paper has no
        // such question.
        var paper = await ReadAsync(await app.Owner.PostAsJsonAsync("/assess/papers", new
        {
            Title = "Project hand-in", Questions = new[] { new { Type = "FileUpload", Text = "Attach your project report.", Marks = 10 } },
        }));
        var question = paper.GetProperty("questions")[0].GetProperty("id").GetGuid();
        await ReadAsync(await app.Owner.PostAsync($"/assess/papers/{paper.GetProperty("id")}/publish", null));
        // The SharedCode access mode lets anyone who has the one code enter and give a name,
        // without seat codes.
        var sitting = await ReadAsync(await app.Owner.PostAsJsonAsync("/assess/sittings", new { Title = "Project hand-in", PaperId = paper.GetProperty("id").GetGuid(), AccessMode = "SharedCode", SharedCode = "2468" }));
        // The short id is the last path segment of the short link returned on publishing.
        var shortId = (await ReadAsync(await app.Owner.PostAsync($"/assess/sittings/{sitting.GetProperty("id")}/publish", null))).GetProperty("shortLink").GetString()!.Split('/')[^1];

        var candidate = app.NewClient();
        var entered = await ReadAsync(await candidate.PostAsJsonAsync($"/assess/sit/s/{shortId}/enter", new { Code = "2468", Name = "Akua", TabId = "tab-1" }));
        candidate.DefaultRequestHeaders.Add("X-Attempt-Token", entered.GetProperty("token").GetString());
        // The bytes start with the PDF header and are sent as application/pdf, together with the
        // question id and tab id as form fields.
        var report = "%PDF-1.4 project report"u8.ToArray();
        var file = new ByteArrayContent(report);
        file.Headers.ContentType = new("application/pdf");
        await ReadAsync(await candidate.PostAsync("/assess/attempt/upload", new MultipartFormDataContent
        {
            { new StringContent(question.ToString()), "questionId" }, { new StringContent("tab-1"), "tab" }, { file, "file", "report.pdf" },
        }));
        await ReadAsync(await candidate.PostAsJsonAsync("/assess/attempt/submit", new { TabId = "tab-1" }));

        var results = await ReadAsync(await app.Owner.GetAsync($"/assess/sittings/{sitting.GetProperty("id")}/results"));
        // The first row is the upload candidate's attempt, since this new sitting has only that
        // one submission.
        var attempt = results.GetProperty("rows")[0].GetProperty("attemptId");
        var answer = (await ReadAsync(await app.Owner.GetAsync($"/assess/sittings/{sitting.GetProperty("id")}/results/attempts/{attempt}"))).GetProperty("answers")[0];
        Assert.Equal("report.pdf", answer.GetProperty("attachmentName").GetString());
        // A file answer cannot be scored by the program, so it is flagged for marking.
        Assert.True(answer.GetProperty("needsMarking").GetBoolean());

        var link = await app.Owner.GetAsync($"/assess/attachments/{answer.GetProperty("attachmentId")}");
        // The attachment link returns exactly the uploaded bytes.
        Assert.Equal(report, await link.Content.ReadAsByteArrayAsync());
    }

    [Fact]
    public async Task Sitting_is_duplicated_updated_closed_binned_restored_and_purged_from_the_bin_by_its_job()
    {
        // The duplicate is moved to shared-code access, published, used and closed, so the fixture
        // sitting itself is not changed.
        var copy = await ReadAsync(await app.Owner.PostAsync($"/assess/sittings/{app.SittingId}/duplicate", null));
        var id = copy.GetProperty("id").GetGuid();
        var updated = await ReadAsync(await app.Owner.PutAsJsonAsync($"/assess/sittings/{id}", new
        {
            Title = "Term 1 science (resit)", app.PaperId, AccessMode = "SharedCode", SharedCode = "4321", DurationMinutes = 20,
        }));
        Assert.Equal("SharedCode", updated.GetProperty("accessMode").GetString());
        var shortId = (await ReadAsync(await app.Owner.PostAsync($"/assess/sittings/{id}/publish", null))).GetProperty("shortLink").GetString()!.Split('/')[^1];

        var candidate = app.NewClient();
        var entered = await ReadAsync(await candidate.PostAsJsonAsync($"/assess/sit/s/{shortId}/enter", new { Code = "4321", Name = "Kwabena", TabId = "tab-1" }));
        candidate.DefaultRequestHeaders.Add("X-Attempt-Token", entered.GetProperty("token").GetString());
        await ReadAsync(await candidate.PostAsJsonAsync("/assess/attempt/submit", new { TabId = "tab-1" }));

        Assert.Equal("Closed", (await ReadAsync(await app.Owner.PostAsync($"/assess/sittings/{id}/close", null))).GetProperty("status").GetString());
        // Deleting moves the sitting to the bin, which keeps its response count of one. The
        // sitting then drops out of the main list.
        Assert.Equal(HttpStatusCode.NoContent, (await app.Owner.DeleteAsync($"/assess/sittings/{id}")).StatusCode);
        var binned = Find(await ReadAsync(await app.Owner.GetAsync("/assess/sittings/bin")), "id", id.ToString());
        Assert.Equal(1, binned.GetProperty("responses").GetInt32());
        Assert.DoesNotContain((await ReadAsync(await app.Owner.GetAsync("/assess/sittings"))).GetProperty("sittings").EnumerateArray(), s => s.GetProperty("id").GetGuid() == id);

        // Restoring brings back the same title and keeps the Closed status it had before it was
        // binned.
        Assert.Equal(HttpStatusCode.NoContent, (await app.Owner.PostAsync($"/assess/sittings/{id}/restore", null)).StatusCode);
        var restored = Find((await ReadAsync(await app.Owner.GetAsync("/assess/sittings"))).GetProperty("sittings"), "id", id.ToString());
        Assert.Equal("Term 1 science (resit)", restored.GetProperty("title").GetString());
        Assert.Equal("Closed", restored.GetProperty("status").GetString());

        // Binned again, and left there the thirty days the bin keeps it.
        Assert.Equal(HttpStatusCode.NoContent, (await app.Owner.DeleteAsync($"/assess/sittings/{id}")).StatusCode);
        // Sets DeletedAt back 30 days directly in the database, so the bin job counts the sitting
        // as expired without the test having to wait.
        await app.DbAsync(db => db.AssessSittings.Where(s => s.Id == id).ExecuteUpdateAsync(s => s.SetProperty(x => x.DeletedAt, DateTimeOffset.UtcNow.AddDays(-30))));
        // After the bin job has run, the sitting is gone from the bin and a restore is refused
        // with 400.
        await app.RunJobsAsync("assess-sitting-bin");
        Assert.DoesNotContain((await ReadAsync(await app.Owner.GetAsync("/assess/sittings/bin"))).EnumerateArray(), s => s.GetProperty("id").GetGuid() == id);
        Assert.Equal(HttpStatusCode.BadRequest, (await app.Owner.PostAsync($"/assess/sittings/{id}/restore", null)).StatusCode);
    }
}
