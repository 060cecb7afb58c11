using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZalraNex.Migrations;

public partial class AddHubtelSavedRecipients : Migration
{
}
