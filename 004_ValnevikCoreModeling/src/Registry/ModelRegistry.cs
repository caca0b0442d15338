/*
 * Stores versioned model content as BLOBs in one SQLite file. A models table points at each
 * model's current version, and a model_versions table holds the bytes, their SHA-256 and
 * descriptive metadata. Every query method and Publish first calls EnsureCreated, then opens a
 * fresh unpooled connection through Open, which sets rollback journaling and runs an integrity
 * check before any SQL. Publish writes the model row, the version row and the current-version
 * pointer in one transaction, and reuses an existing version when the bytes hash the same.
 * RegistryPaths supplies the default location and the conflicted-copy lookup, and TryBackup copies
 * the file into a backups folder beside it.
 */
using System.Data;
using System.Globalization;
using Valnevik.Core.Modeling.Provenance;
using Microsoft.Data.Sqlite;

namespace Valnevik.Core.Modeling.Registry;

/// <summary>
/// SQLite-backed model registry on a robust local path that is normally synced by a
/// provider such as OneDrive. Holds the BLOB bytes; the provider syncs the file.
/// </summary>
public sealed class ModelRegistry
{
    public const string ValnevikModelKind = "valnevik";

    /// <summary>
    /// Column order here must match the ordinals in ReadVersion. content_blob and
    /// model_summary_json are left out so that listing versions never loads blobs; those two are
    /// fetched one at a time by GetVersionBytes and GetVersionSummaryJson.
    /// </summary>
    private const string VersionSelect =
        "SELECT id,model_id,version,content_sha256,source_format,schema_version,authoring_tool,authoring_tool_version,notes,created_at,created_by FROM model_versions";

    private readonly string _path;

    /// <summary>
    /// A null, empty or whitespace-only path falls back to the default location. No file is touched
    /// until the first method that opens the database.
    /// </summary>
    public ModelRegistry(string? registryPath = null)
    {
        _path = string.IsNullOrWhiteSpace(registryPath)
            ? RegistryPaths.DefaultRegistryPath()
            : registryPath;
    }

    public string Path => _path;

    public void EnsureCreated()
    {
        // GetFullPath resolves a relative path against the current directory. The parent folder is
        // created first so that SQLite can create the file inside it.
        string dir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(_path))!;
        if (!string.IsNullOrEmpty(dir))
        {
            Directory.CreateDirectory(dir);
        }
        using var conn = Open();
        // IF NOT EXISTS makes this safe to run on every call. UNIQUE(model_id, version) means a
        // model can never hold two rows with the same version string.
        Exec(conn, @"CREATE TABLE IF NOT EXISTS models (
    id            TEXT PRIMARY KEY,
    model_kind    TEXT NOT NULL,
    name          TEXT NOT NULL,
    description   TEXT,
    created_at    TEXT NOT NULL,
    created_by    TEXT,
    current_version_id TEXT
);
CREATE TABLE IF NOT EXISTS model_versions (
    id                     TEXT PRIMARY KEY,
    model_id               TEXT NOT NULL,
    version                TEXT NOT NULL,
    content_blob           BLOB NOT NULL,
    content_sha256         TEXT NOT NULL,
    source_format          TEXT,
    schema_version         TEXT,
    authoring_tool         TEXT,
    authoring_tool_version TEXT,
    model_summary_json     TEXT,
    notes                  TEXT,
    created_at             TEXT NOT NULL,
    created_by             TEXT,
    UNIQUE(model_id, version)
);
CREATE INDEX IF NOT EXISTS idx_model_versions_model ON model_versions(model_id);
CREATE INDEX IF NOT EXISTS idx_model_versions_sha ON model_versions(content_sha256);");
    }

    /// <summary>
    /// Returns sibling files matching the registry's name and extension whose names contain
    /// "conflict", sorted case-insensitively. The registry file itself is excluded.
    /// </summary>
    public IReadOnlyList<string> ConflictedCopies() => RegistryPaths.FindConflictedCopies(_path);

    /// <summary>
    /// Null lists every kind. The default lists only models that Publish created, since Publish
    /// always stores ValnevikModelKind.
    /// </summary>
    public IReadOnlyList<RegistryModel> ListModels(string? modelKind = ValnevikModelKind)
    {
        EnsureCreated();
        using var conn = Open();
        using var cmd = conn.CreateCommand();
        // COLLATE NOCASE sorts names without regard to letter case. A null kind drops the WHERE
        // clause, so no parameter is bound.
        cmd.CommandText = modelKind is null
            ? "SELECT id,model_kind,name,description,created_at,created_by,current_version_id FROM models ORDER BY name COLLATE NOCASE;"
            : "SELECT id,model_kind,name,description,created_at,created_by,current_version_id FROM models WHERE model_kind=$k ORDER BY name COLLATE NOCASE;";
        if (modelKind is not null)
        {
            cmd.Parameters.AddWithValue("$k", modelKind);
        }

        using var reader = cmd.ExecuteReader();
        var list = new List<RegistryModel>();
        while (reader.Read())
        {
            list.Add(ReadModel(reader));
        }
        return list;
    }

    public RegistryModel? GetModel(string id)
    {
        EnsureCreated();
        using var conn = Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT id,model_kind,name,description,created_at,created_by,current_version_id FROM models WHERE id=$id;";
        cmd.Parameters.AddWithValue("$id", id);
        using var reader = cmd.ExecuteReader();
        // Returns null when no model has this id.
        return reader.Read() ? ReadModel(reader) : null;
    }

    public IReadOnlyList<RegistryVersion> ListVersions(string modelId)
    {
        EnsureCreated();
        using var conn = Open();
        using var cmd = conn.CreateCommand();
        // The integer cast sorts "2" before "10", which plain text ordering would reverse. The
        // second key breaks ties between versions that cast to the same number.
        cmd.CommandText = "SELECT id,model_id,version,content_sha256,source_format,schema_version,authoring_tool,authoring_tool_version,notes,created_at,created_by FROM model_versions WHERE model_id=$m ORDER BY CAST(version AS INTEGER), version;";
        cmd.Parameters.AddWithValue("$m", modelId);
        using var reader = cmd.ExecuteReader();
        var list = new List<RegistryVersion>();
        while (reader.Read())
        {
            list.Add(ReadVersion(reader));
        }
        return list;
    }

    public RegistryVersion? GetVersion(string versionId)
    {
        EnsureCreated();
        using var conn = Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT id,model_id,version,content_sha256,source_format,schema_version,authoring_tool,authoring_tool_version,notes,created_at,created_by FROM model_versions WHERE id=$id;";
        cmd.Parameters.AddWithValue("$id", versionId);
        using var reader = cmd.ExecuteReader();
        return reader.Read() ? ReadVersion(reader) : null;
    }

    /// <summary>
    /// Uses two separate connections. It returns null when the model is missing or has no current
    /// version yet.
    /// </summary>
    public RegistryVersion? GetCurrentVersion(string modelId)
    {
        var model = GetModel(modelId);
        if (model?.CurrentVersionId is null)
        {
            return null;
        }
        return GetVersion(model.CurrentVersionId);
    }

    /// <summary>
    /// Null when the id is unknown or the stored value is not a byte array.
    /// </summary>
    public byte[]? GetVersionBytes(string versionId) => ScalarBytes(versionId, "content_blob");

    /// <summary>
    /// Null when the id is unknown or the summary was stored as NULL.
    /// </summary>
    public string? GetVersionSummaryJson(string versionId) => ScalarText(versionId, "model_summary_json");

    /// <summary>
    /// Idempotent publish. If <see cref="PublishRequest.ModelId"/> is null, the model is created.
    /// If a version with the same content SHA256 already exists for that model, that existing
    /// version is returned (no duplicate row). Otherwise a new numbered version is appended.
    /// Either way the returned version becomes the model's current version.
    /// </summary>
    public PublishResult Publish(PublishRequest req)
    {
        // Null or zero-length content is rejected before the database is touched.
        if (req.ContentBlob is null || req.ContentBlob.Length == 0)
        {
            throw new ArgumentException("ContentBlob is required.", nameof(req));
        }

        EnsureCreated();
        // This hash is the dedupe key, compared against content_sha256 rows of the same model
        // only.
        string sha = ValnevikModelSummary.Sha256Hex(req.ContentBlob);
        // Round-trip "o" format in UTC. The same timestamp is written to both tables when both
        // rows are created in this call.
        string now = DateTimeOffset.UtcNow.ToString("o", CultureInfo.InvariantCulture);

        using var conn = Open();
        // Disposing the transaction without Commit rolls back, so an exception anywhere below
        // leaves neither the model row, the version row nor the pointer change behind.
        using var tx = conn.BeginTransaction();

        string modelId = req.ModelId ?? NewId();
        // An existing ModelId is reused. A null ModelId, or one with no row, falls through and
        // inserts a new models row under the supplied id or a fresh GUID. For example, ModelId
        // "abc" with no row creates model "abc".
        if (req.ModelId is not null && RowExists(conn, "models", req.ModelId))
        {
            modelId = req.ModelId;
        }
        else
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "INSERT INTO models(id,model_kind,name,description,created_at,created_by,current_version_id) VALUES($id,$k,$n,$d,$c,$by,NULL);";
            cmd.Parameters.AddWithValue("$id", modelId);
            cmd.Parameters.AddWithValue("$k", ValnevikModelKind);
            cmd.Parameters.AddWithValue("$n", req.Name);
            cmd.Parameters.AddWithValue("$d", (object?)req.Description ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$c", now);
            cmd.Parameters.AddWithValue("$by", (object?)req.CreatedBy ?? DBNull.Value);
            cmd.ExecuteNonQuery();
        }

        string versionId;
        string versionNumber;
        bool deduplicated;

        // Dedupe: identical content already published for this model.
        string? existingId = ScalarString(conn,
            "SELECT id FROM model_versions WHERE model_id=$m AND content_sha256=$s LIMIT 1;",
            ("$m", modelId), ("$s", sha));
        // A match only counts within this model, so the same bytes published under another model
        // get their own row there. On reuse, the request's notes and metadata are not written.
        if (existingId is not null)
        {
            versionId = existingId;
            versionNumber = ScalarString(conn, "SELECT version FROM model_versions WHERE id=$id;", ("$id", existingId)) ?? "1";
            deduplicated = true;
        }
        else
        {
            // For example, if this model holds versions "1", "2" and "5", the next is "6". A model
            // with no versions starts at "1".
            int nextVersionNumber = NextVersionNumber(conn, modelId);
            versionNumber = nextVersionNumber.ToString(CultureInfo.InvariantCulture);
            versionId = NewId();
            deduplicated = false;

            using var cmd = conn.CreateCommand();
            // Runs only when the hash is new for this model. The computed number keeps the
            // UNIQUE(model_id, version) constraint satisfied.
            cmd.CommandText = @"INSERT INTO model_versions(id,model_id,version,content_blob,content_sha256,source_format,
    schema_version,authoring_tool,authoring_tool_version,model_summary_json,notes,created_at,created_by)
VALUES($id,$m,$v,$blob,$sha,$sf,$schema,$tool,$toolv,$sum,$notes,$c,$by);";
            cmd.Parameters.AddWithValue("$id", versionId);
            cmd.Parameters.AddWithValue("$m", modelId);
            cmd.Parameters.AddWithValue("$v", versionNumber);
            cmd.Parameters.AddWithValue("$blob", req.ContentBlob);
            cmd.Parameters.AddWithValue("$sha", sha);
            cmd.Parameters.AddWithValue("$sf", (object?)req.SourceFormat ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$schema", (object?)req.SchemaVersion ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$tool", (object?)req.AuthoringTool ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$toolv", (object?)req.AuthoringToolVersion ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$sum", (object?)req.ModelSummaryJson ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$notes", (object?)req.Notes ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$c", now);
            cmd.Parameters.AddWithValue("$by", (object?)req.CreatedBy ?? DBNull.Value);
            cmd.ExecuteNonQuery();
        }

        // Runs in both branches, so republishing older content moves the pointer back. For
        // example, v1 holds A and v2 holds B; publishing A again returns v1 and makes v1 current.
        using (var cmd = conn.CreateCommand())
        {
            cmd.CommandText = "UPDATE models SET current_version_id=$v WHERE id=$m;";
            cmd.Parameters.AddWithValue("$v", versionId);
            cmd.Parameters.AddWithValue("$m", modelId);
            cmd.ExecuteNonQuery();
        }

        tx.Commit();
        // Read back on the same connection after commit. The null-forgiving operators rest on both
        // rows having just been written or found.
        var model = GetModelInternal(conn, modelId)!;
        var version = GetVersionInternal(conn, versionId)!;
        // The backup runs after commit, so the copy includes this publish. A failed backup does
        // not affect the result.
        if (req.MakeBackup)
        {
            TryBackup();
        }
        return new PublishResult(model, version, ReusedExisting: deduplicated);
    }

    /// <summary>
    /// Copies the registry to backups/&lt;name&gt;-&lt;yyyyMMdd-HHmmss&gt;&lt;ext&gt; next to it
    /// and returns the copy's path, or null.
    /// </summary>
    public string? TryBackup()
    {
        try
        {
            if (!File.Exists(_path))
            {
                return null;
            }
            string backupDir = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(_path))!, "backups");
            Directory.CreateDirectory(backupDir);
            // Uses local time with second precision, so two backups within the same second
            // collide.
            string stamp = DateTimeOffset.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture);
            string target = System.IO.Path.Combine(
                backupDir,
                System.IO.Path.GetFileNameWithoutExtension(_path) + "-" + stamp + System.IO.Path.GetExtension(_path));
            // With overwrite disabled, a colliding name throws, and the catch turns that into
            // null.
            File.Copy(_path, target, overwrite: false);
            return target;
        }
        catch
        {
            // Any failure, including I/O or access errors, yields null instead of an exception.
            return null;
        }
    }

    /// <summary>
    /// Pooling is off, so each connection is a new handle opened and closed per call. The caller
    /// must dispose the returned connection.
    /// </summary>
    private SqliteConnection Open()
    {
        var connection = new SqliteConnection($"Data Source={_path};Pooling=False");
        connection.Open();
        // Use a rollback journal (not WAL) so the provider-synced file is self-contained.
        Exec(connection, "PRAGMA journal_mode=DELETE;");
        using (var check = connection.CreateCommand())
        {
            // Runs on every open. Only a first result of "ok", in any case, passes. Anything else
            // throws InvalidDataException, so every method that opens the database stops on a file
            // that fails the check.
            check.CommandText = "PRAGMA quick_check;";
            string? quickCheckResult = check.ExecuteScalar() as string;
            if (!string.Equals(quickCheckResult, "ok", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException($"Registry integrity check failed for '{_path}': {quickCheckResult}");
            }
        }
        return connection;
    }

    /// <summary>
    /// Also runs multi-statement text, as EnsureCreated passes the full schema in one string.
    /// </summary>
    private static void Exec(SqliteConnection conn, string sql)
    {
        using var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    }

    private static int NextVersionNumber(SqliteConnection conn, string modelId)
    {
        using var cmd = conn.CreateCommand();
        // In SQLite, CAST of a non-numeric version gives 0. COALESCE turns an empty set into 0, so
        // the first version is 1.
        cmd.CommandText = "SELECT COALESCE(MAX(CAST(version AS INTEGER)),0) FROM model_versions WHERE model_id=$m;";
        cmd.Parameters.AddWithValue("$m", modelId);
        return Convert.ToInt32(cmd.ExecuteScalar(), CultureInfo.InvariantCulture) + 1;
    }

    /// <summary>
    /// The table name is placed into the SQL text while the id is bound as a parameter. The only
    /// caller passes the literal "models".
    /// </summary>
    private static bool RowExists(SqliteConnection conn, string table, string id)
    {
        using var cmd = conn.CreateCommand();
        cmd.CommandText = $"SELECT 1 FROM {table} WHERE id=$id LIMIT 1;";
        cmd.Parameters.AddWithValue("$id", id);
        return cmd.ExecuteScalar() is not null;
    }

    /// <summary>
    /// Binds each name/value pair. It returns null when there is no row or the first column is not
    /// text.
    /// </summary>
    private static string? ScalarString(SqliteConnection conn, string sql, params (string, object)[] ps)
    {
        using var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        foreach ((string n, object v) in ps)
        {
            cmd.Parameters.AddWithValue(n, v);
        }
        return cmd.ExecuteScalar() as string;
    }

    /// <summary>
    /// The column name is placed into the SQL text, and both callers pass fixed names. Each call
    /// opens its own connection.
    /// </summary>
    private byte[]? ScalarBytes(string versionId, string col)
    {
        EnsureCreated();
        using var conn = Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = $"SELECT {col} FROM model_versions WHERE id=$id;";
        cmd.Parameters.AddWithValue("$id", versionId);
        return cmd.ExecuteScalar() as byte[];
    }

    private string? ScalarText(string versionId, string col)
    {
        EnsureCreated();
        using var conn = Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = $"SELECT {col} FROM model_versions WHERE id=$id;";
        cmd.Parameters.AddWithValue("$id", versionId);
        return cmd.ExecuteScalar() as string;
    }

    /// <summary>
    /// Same query as GetModel, but it reuses the caller's connection and skips EnsureCreated. This
    /// lets Publish read back rows on its open connection.
    /// </summary>
    private static RegistryModel? GetModelInternal(SqliteConnection conn, string id)
    {
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT id,model_kind,name,description,created_at,created_by,current_version_id FROM models WHERE id=$id;";
        cmd.Parameters.AddWithValue("$id", id);
        using var reader = cmd.ExecuteReader();
        return reader.Read() ? ReadModel(reader) : null;
    }

    private static RegistryVersion? GetVersionInternal(SqliteConnection conn, string id)
    {
        using var cmd = conn.CreateCommand();
        cmd.CommandText = VersionSelect + " WHERE id=$id;";
        cmd.Parameters.AddWithValue("$id", id);
        using var reader = cmd.ExecuteReader();
        return reader.Read() ? ReadVersion(reader) : null;
    }

    /// <summary>
    /// Ordinals follow the models SELECT lists. Columns 0, 1, 2 and 4 are NOT NULL in the schema
    /// and are read without a null check.
    /// </summary>
    private static RegistryModel ReadModel(IDataRecord r) => new(
        r.GetString(0), r.GetString(1), r.GetString(2), r.IsDBNull(3) ? null : r.GetString(3),
        r.GetString(4), r.IsDBNull(5) ? null : r.GetString(5), r.IsDBNull(6) ? null : r.GetString(6));

    /// <summary>
    /// Ordinals follow VersionSelect. Columns 0 to 3 and 9 are NOT NULL in the schema.
    /// </summary>
    private static RegistryVersion ReadVersion(IDataRecord r) => new(
        r.GetString(0), r.GetString(1), r.GetString(2), r.GetString(3),
        r.IsDBNull(4) ? null : r.GetString(4), r.IsDBNull(5) ? null : r.GetString(5), r.IsDBNull(6) ? null : r.GetString(6),
        r.IsDBNull(7) ? null : r.GetString(7), r.IsDBNull(8) ? null : r.GetString(8),
        r.GetString(9), r.IsDBNull(10) ? null : r.GetString(10));

    /// <summary>
    /// Format "d" gives the hyphenated 36-character GUID text used for both model and version ids.
    /// </summary>
    private static string NewId() => Guid.NewGuid().ToString("d");
}
