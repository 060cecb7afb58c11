#pragma warning disable CS0108 // Hide inherited member keyword.

using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations;

/// <inheritdoc />
public partial class AddAiDraftingFeatureGate : Migration
{
}
