using SODefinitions.Puzzle;
using UnityEngine;

namespace Progress.Migrations
{
    /// <summary>
    /// Represents a single ordered game-data migration.
    ///
    /// HOW TO ADD A NEW MIGRATION:
    ///   1. Right-click → Create → Migrations → DEMigration.
    ///   2. Give it a unique <see cref="migrationId"/> (never change it after shipping).
    ///   3. Populate <see cref="actionContainer"/> with the game-data
    ///        file actions the migration requires.
    ///   4. Append the asset to <see cref="MigrationRegistry"/>'s ordered list.
    ///
    /// DO NOT rename or delete a migration after it has shipped in a release.
    /// The ID is stored in each save file's migrations.json so a rename
    /// would cause the migration to run again on the next boot.
    /// </summary>
    [CreateAssetMenu(fileName = "DEMigration", menuName = "Migrations/DEMigration", order = 1)]
    public class DEMigration : ScriptableObject
    {
        /// <summary>
        /// Unique ID for this migration. Stored inside migrations.json to track
        /// completion state — never change this after the migration has shipped.
        /// </summary>
        [Tooltip("Unique identifier for this migration. Must never change after shipping.")]
        public DEMigrationId migrationId;

        /// <summary>
        /// Free-text description of what this migration does, for developer reference.
        /// </summary>
        [Tooltip("Description of what this migration does. (Optional)")]
        public string description;

        /// <summary>
        /// The version of the game this migration is for. Used by the pipeline to
        /// decide whether a migration should run based on when the save data was
        /// created and what version migrations were last applied for.
        /// </summary>
        [Tooltip("The version of the game this migration is for.")]
        public string gameVersion;

        /// <summary>
        /// The ordered list of game-data file-system actions to execute when this migration
        /// runs.
        /// </summary>
        [Tooltip("All file-system actions this migration must perform before being marked complete.")]
        public ActionContainer actionContainer;
    }
}
