using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using RalleTo.Features.CompensationPeriods.Models;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations
{
    public partial class AddPayrollFeatureGate : Migration
    {
    }
}
