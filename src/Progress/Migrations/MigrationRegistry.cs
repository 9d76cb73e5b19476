using System.Collections.Generic;
using UnityEngine;

namespace Progress.Migrations
{
    /// <summary>
    /// ScriptableObject registry that owns the canonical ordered list of game-data
    /// migrations. Assign this asset to <see cref="MigrationRunner"/> in the Inspector
    /// instead of listing individual migration assets there.
    ///
    /// HOW TO ADD A NEW MIGRATION:
    ///   1. Create a new <see cref="DEMigration"/> ScriptableObject
    ///      (menu: Create → Migrations → DEMigration).
    ///   2. Assign a unique <see cref="DEMigrationId"/> value and any file actions.
    ///   3. Open this asset in the Inspector and append the new migration to the end of
    ///      <see cref="migrations"/>. Order matters — list entries run top-to-bottom.
    ///
    /// DO NOT rename or delete a migration after it has shipped. The ID is stored in
    /// each save slot's migrations.json to track completion; renaming it causes the
    /// migration to run again on the next boot.
    /// </summary>
    [CreateAssetMenu(fileName = "MigrationRegistry", menuName = "Migrations/MigrationRegistry")]
    public class MigrationRegistry : ScriptableObject
    {
        /// <summary>
        /// The ordered list of migrations the pipeline will evaluate.
        /// Only migrations that have not yet appeared in the save's migrations.json
        /// AND whose gameVersion > max(createdAt, last migrated) will run.
        /// </summary>
        [SerializeField] private List<DEMigration> migrations = new();

        /// <summary>
        /// Returns the serialized list itself. A caller that adds, removes or reorders entries
        /// changes what the pipeline runs and in what order. Position in this list decides run
        /// order, not the migrationId value.
        /// </summary>
        public List<DEMigration> Migrations => migrations;
    }
}
