using Microsoft.EntityFrameworkCore.Migrations;

namespace ZalraNex.Migrations;

public partial class SeedProAndEnterprisePlanAiDraftingEnabled : Migration { }
