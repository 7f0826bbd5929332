using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Sqlite;
using OBBETIX.StoreLogic.Data;

#nullable disable

namespace OBBETIX.StoreLogic.Migrations
{
    [DbContext(typeof(StoreDbContext))]
    [Migration("20260713010112_InitialCreate")]
    public partial class InitialCreate : Migration
    {
    }
}
