/*
 * Creates the first SQLite schema: avatars, user preferences, and presets grouped into categories
 * that can nest, each category owning one settings row. Up creates each table after the tables it
 * references, then indexes every foreign key column. Down drops the tables so that each one goes
 * before the tables it references.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Zenvolin.VRC.OSCLink.App.Data.Migrations
{
    /// <inheritdoc />
    public partial class Initial : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Avatar ids are text keys supplied by the app, not generated by the database.
            migrationBuilder.CreateTable(
                name: "Avatars",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Avatars", x => x.Id);
                });

            // A standalone key-value table with no relationships; keys are at most 100 characters.
            migrationBuilder.CreateTable(
                name: "UserPrefs",
                columns: table => new
                {
                    Key = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    Value = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserPrefs", x => x.Key);
                });

            // Autoincrement makes SQLite never reuse the id of a deleted row.
            migrationBuilder.CreateTable(
                name: "PresetSettings",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    AvatarId = table.Column<string>(type: "TEXT", nullable: true),
                    Blacklist = table.Column<string>(type: "TEXT", nullable: false),
                    Whitelist = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PresetSettings", x => x.Id);
                    // No onDelete is given, so the default NoAction applies. The database neither
                    // removes nor clears a settings row when its avatar is deleted, and AvatarId
                    // may also be null.
                    table.ForeignKey(
                        name: "FK_PresetSettings_Avatars_AvatarId",
                        column: x => x.AvatarId,
                        principalTable: "Avatars",
                        principalColumn: "Id");
                });

            // Created after PresetSettings because it references that table.
            migrationBuilder.CreateTable(
                name: "PresetCategories",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Order = table.Column<int>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    AvatarId = table.Column<string>(type: "TEXT", nullable: false),
                    SettingsId = table.Column<int>(type: "INTEGER", nullable: false),
                    CategoryId = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PresetCategories", x => x.Id);
                    table.ForeignKey(
                        name: "FK_PresetCategories_Avatars_AvatarId",
                        column: x => x.AvatarId,
                        principalTable: "Avatars",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // A category may sit inside another. Deleting a category cascades to its
                    // subcategories at every depth and, through the Presets key, to their presets.
                    table.ForeignKey(
                        name: "FK_PresetCategories_PresetCategories_CategoryId",
                        column: x => x.CategoryId,
                        principalTable: "PresetCategories",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a settings row also deletes the category that uses it, and through
                    // the cascades its subcategories and presets.
                    table.ForeignKey(
                        name: "FK_PresetCategories_PresetSettings_SettingsId",
                        column: x => x.SettingsId,
                        principalTable: "PresetSettings",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // CategoryId is nullable, so a preset may sit outside any category, while its avatar
            // link is required.
            migrationBuilder.CreateTable(
                name: "Presets",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Order = table.Column<int>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    AvatarId = table.Column<string>(type: "TEXT", nullable: false),
                    CategoryId = table.Column<int>(type: "INTEGER", nullable: true),
                    Parameters = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Presets", x => x.Id);
                    // Deleting an avatar removes its presets directly as well as through its
                    // categories.
                    table.ForeignKey(
                        name: "FK_Presets_Avatars_AvatarId",
                        column: x => x.AvatarId,
                        principalTable: "Avatars",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_Presets_PresetCategories_CategoryId",
                        column: x => x.CategoryId,
                        principalTable: "PresetCategories",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // One index per foreign key column, so lookups and cascades by those columns need not
            // scan the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_PresetCategories_AvatarId",
                table: "PresetCategories",
                column: "AvatarId");

            migrationBuilder.CreateIndex(
                name: "IX_PresetCategories_CategoryId",
                table: "PresetCategories",
                column: "CategoryId");

            // Unique, so each settings row belongs to at most one category.
            migrationBuilder.CreateIndex(
                name: "IX_PresetCategories_SettingsId",
                table: "PresetCategories",
                column: "SettingsId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Presets_AvatarId",
                table: "Presets",
                column: "AvatarId");

            migrationBuilder.CreateIndex(
                name: "IX_Presets_CategoryId",
                table: "Presets",
                column: "CategoryId");

            migrationBuilder.CreateIndex(
                name: "IX_PresetSettings_AvatarId",
                table: "PresetSettings",
                column: "AvatarId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Presets goes first because it references PresetCategories, which references
            // PresetSettings, which references Avatars.
            migrationBuilder.DropTable(
                name: "Presets");

            migrationBuilder.DropTable(
                name: "UserPrefs");

            migrationBuilder.DropTable(
                name: "PresetCategories");

            migrationBuilder.DropTable(
                name: "PresetSettings");

            migrationBuilder.DropTable(
                name: "Avatars");
        }
    }
}
