/*
 * Builds the boss's custom masks for the Inscryption API. Each mask name maps to an OBJ model,
 * which DaoObj parses into a centred, unit-height mesh with one submesh per material. DaoMaterials
 * turns those material names into Standard-shader materials, textured from art/tex. DaoMasks wraps
 * the result in an inactive prefab, registers it with MaskManager and records the returned mask
 * ID. Initialize must run before GetId can return anything but NoMask, because the name-to-ID
 * table is filled only during registration. Parsed models are cached by path, so every visual of
 * one mask shares a single Mesh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DiskCardGame;
using UnityEngine;

namespace DaoTrinityBoss
{
    // ============================================================
    //  DaoMasks.cs —— 镶嵌真实纹理的自定义木面具
    //
    //  注册方式（Inscryption API）：
    //    1) 用 OBJ 模型和贴图做一个预制体
    //    2) 用 RegisterPrefab 注册，再用 MaskManager.Add 加进面具列表
    // ============================================================
    public static class DaoMasks
    {
        /// <summary>
        /// Guards Initialize so a second call does not register the seven masks again.
        /// </summary>
        private static bool initialized;

        public static void Initialize()
        {
            if (initialized) return;
            initialized = true;

            // These names are the keys looked up in Models, FrontPrefix, BodyPrefix and Ids, and
            // the values of PhaseToName, so adding a mask means adding its name here and in
            // Models.
            string[] names = { "yangmei", "shichen", "hongjun", "tiandao", "pangu", "dadao", "hongmeng" };
            foreach (var name in names) Register(name);

            // Only names whose prefab was built appear here, because Register adds to Ids after a
            // successful build.
            Plugin.Log.LogInfo("[天道] 面具注册完成：" + string.Join(", ", Ids.Keys));
        }

        /// <summary>
        /// If the prefab cannot be built, the name is left out of Ids, and any phase mapped to it
        /// falls back to NoMask in GetId.
        /// </summary>
        private static void Register(string name)
        {
            var prefab = BuildPrefab(name);
            if (prefab == null)
            {
                Plugin.Log.LogError("[天道] 面具 " + name + " prefab 构建失败，跳过");
                return;
            }

            var resource = new InscryptionAPI.Items.ResourceLookup();
            resource.FromPrefab(prefab);

            // The prefab is registered first so that its model type can be attached to the mask
            // created next; the mask then instantiates this prefab as its model.
            var modelType = InscryptionAPI.Masks.MaskManager.RegisterPrefab(
                "DaoTrinityBoss", "Dao_" + name, resource);

            var mask = InscryptionAPI.Masks.MaskManager.Add("DaoTrinityBoss", "DaoMask_" + name, "");
            mask.SetModelType(modelType);
            mask.SetMaskBehaviour(typeof(DaoMaskBehaviour));

            Ids[name] = mask.ID;
            Plugin.Log.LogInfo("[天道] 注册面具 " + name + " ID=" + ((int)mask.ID));
        }

        /// <summary>
        /// Wraps BuildVisual's object as a template. DontDestroyOnLoad keeps it alive across scene
        /// loads, and SetActive(false) keeps the template itself from being shown or lit.
        /// </summary>
        private static GameObject BuildPrefab(string name)
        {
            // prefab 是模板，保持关闭
            GameObject go = BuildVisual(name);
            if (go == null) return null;
            go.name = "DaoMaskPrefab_" + name;
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.SetActive(false);
            return go;
        }

        /// <summary>
        /// Returns an active, unregistered mask object, or null when the name has no entry in
        /// Models or the OBJ file cannot be loaded. The mesh is the cached shared instance, so
        /// editing mf.sharedMesh would change every mask built from the same model.
        /// </summary>
        public static GameObject BuildVisual(string name)
        {
            string modelRel;
            if (!Models.TryGetValue(name, out modelRel)) return null;

            var model = DaoObj.LoadModel("art/models/" + modelRel + ".obj");
            if (model == null) return null;

            // 正脸和背/边的贴图前缀可分开指定，缺省都用面具名
            string frontPrefix;
            // A missing or empty entry falls back to the mask name. For "hongmeng" the face uses
            // hongmeng textures while back and edge use tiandao ones.
            if (!FrontPrefix.TryGetValue(name, out frontPrefix) || string.IsNullOrEmpty(frontPrefix)) frontPrefix = name;
            string bodyPrefix;
            if (!BodyPrefix.TryGetValue(name, out bodyPrefix) || string.IsNullOrEmpty(bodyPrefix)) bodyPrefix = name;

            var holder = new GameObject("DaoMaskView_" + name);

            var mf = holder.AddComponent<MeshFilter>();
            mf.sharedMesh = model.Mesh;

            var mr = holder.AddComponent<MeshRenderer>();
            // Material slots follow the model's submesh order, which is the order its materials
            // first appear in the OBJ faces.
            mr.sharedMaterials = DaoMaterials.Build(frontPrefix, bodyPrefix, model.MaterialNames);

            // 面具自己带一盏暖色点光
            var lightGo = new GameObject("DaoMaskLight");
            // Passing false keeps the given position in the holder's local space, so the light
            // moves and scales with the mask.
            lightGo.transform.SetParent(holder.transform, false);
            lightGo.transform.localPosition = new Vector3(-0.45f, 0.35f, 0.8f);
            var light = lightGo.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = new Color(1f, 0.86f, 0.66f);
            light.intensity = 1.25f;
            light.range = 4f;

            return holder;
        }

        // ------------------------------------------------------------------
        // 参考高度：克隆一个原版面具量它的包围盒；量不到就用 0.9。
        // 只量一次，之后直接读字段。
        // ------------------------------------------------------------------
        private static float referenceHeight;

        /// <summary>
        /// Measured lazily on first read. MeasureReferenceHeight always returns a value above
        /// 0.001, so the measurement runs at most once.
        /// </summary>
        public static float ReferenceHeight
        {
            get
            {
                if (referenceHeight <= 0f) referenceHeight = MeasureReferenceHeight();
                return referenceHeight;
            }
        }

        /// <summary>
        /// Returns the height of the first base mask that yields a positive size. It instantiates
        /// that mask's prefab, unions the world bounds of all its renderers, including inactive
        /// ones, and takes the Y extent. Masks without a prefab or without renderers are skipped.
        /// Any exception, or no usable mask, gives 0.9.
        /// </summary>
        private static float MeasureReferenceHeight()
        {
            try
            {
                if (InscryptionAPI.Masks.MaskManager.BaseMasks != null)
                {
                    foreach (var m in InscryptionAPI.Masks.MaskManager.BaseMasks)
                    {
                        InscryptionAPI.Items.ResourceLookup rl;
                        if (m == null || !InscryptionAPI.Masks.MaskManager.TypeToPrefabLookup.TryGetValue(m.ModelType, out rl) || rl == null) continue;
                        var go = rl.Get<GameObject>();
                        if (go == null) continue;
                        // 克隆一份量再毁掉
                        GameObject probe = UnityEngine.Object.Instantiate(go);
                        // The clone is activated before measuring, because an inactive clone's
                        // renderers may report empty bounds.
                        probe.SetActive(true);
                        Renderer[] rs = probe.GetComponentsInChildren<Renderer>(true);
                        if (rs.Length == 0) { UnityEngine.Object.Destroy(probe); continue; }
                        Bounds b = rs[0].bounds;
                        for (int i = 1; i < rs.Length; i++) b.Encapsulate(rs[i].bounds);
                        float h = b.size.y;
                        // Unity's Destroy is deferred to the end of the frame, so the clone exists
                        // briefly after measurement.
                        UnityEngine.Object.Destroy(probe);
                        if (h > 0.001f) { Plugin.Log.LogInfo("[天道] 原版面具参考高度 " + h.ToString("F3")); return h; }
                    }
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("[天道] 测量原版面具失败：" + e.Message); }
            Plugin.Log.LogWarning("[天道] 用默认面具高度 0.9");
            return 0.9f;
        }

        /// <summary>
        /// Returns null for a phase without a mapping, for example 0 or 10.
        /// </summary>
        public static string NameOf(int phase)
        {
            string n;
            PhaseToName.TryGetValue(phase, out n);
            return n;
        }

        /// <summary>
        /// A phase maps to a real mask only if its name is in PhaseToName and that mask registered
        /// successfully; otherwise the API's NoMask is returned. For example, phases 1 and 2 both
        /// give the yangmei ID.
        /// </summary>
        public static LeshyAnimationController.Mask GetId(int phase)
        {
            string n;
            if (PhaseToName.TryGetValue(phase, out n) && Ids.ContainsKey(n)) return Ids[n];
            return InscryptionAPI.Masks.MaskManager.NoMask;
        }

        /// <summary>
        /// Set and read from outside this class; nothing here assigns it.
        /// </summary>
        public static string CurrentName { get; set; }

        // 阶段 -> 面具名
        private static readonly Dictionary<int, string> PhaseToName = new Dictionary<int, string>
        {
            { 1, "yangmei" }, { 2, "yangmei" }, { 3, "shichen" }, { 4, "shichen" },
            { 5, "hongjun" }, { 6, "tiandao" }, { 7, "pangu" }, { 8, "dadao" }, { 9, "hongmeng" }
        };

        // 面具名 -> art/models 下的 OBJ 模型名
        private static readonly Dictionary<string, string> Models = new Dictionary<string, string>
        {
            { "yangmei", "mask_yangmei_fitted" }, { "shichen", "mask_shichen_fitted" },
            { "hongjun", "mask_hongjun_fitted" }, { "tiandao", "mask_tiandao_fitted" },
            { "pangu", "mask_pangu_fitted" }, { "dadao", "mask_dadao_fitted" },
            { "hongmeng", "mask_hongmeng" }
        };

        // 正脸贴图前缀（没有就用面具名）
        private static readonly Dictionary<string, string> FrontPrefix = new Dictionary<string, string>
        {
            { "hongmeng", "hongmeng" }
        };

        // 背/边贴图前缀（没有就用面具名）
        private static readonly Dictionary<string, string> BodyPrefix = new Dictionary<string, string>
        {
            { "hongmeng", "tiandao" }
        };

        /// <summary>
        /// Filled by Register. It stays empty until Initialize has run.
        /// </summary>
        private static readonly Dictionary<string, LeshyAnimationController.Mask> Ids
            = new Dictionary<string, LeshyAnimationController.Mask>();
    }

    public static class DaoMaterials
    {
        private const string TexDir = "art/tex";

        // 材质槽位顺序 = OBJ 里 usemtl 出现顺序
        public static Material[] Build(string frontPrefix, string bodyPrefix, List<string> names)
        {
            Material[] mats = new Material[names.Count];
            for (int i = 0; i < names.Count; i++) mats[i] = BuildOne(names[i], frontPrefix, bodyPrefix);
            return mats;
        }

        /// <summary>
        /// Keyword checks run in a fixed order, so the first match wins. "gold_front" becomes Gold,
        /// not a textured front. A textured material takes prefix plus suffix. For "hongmeng" with
        /// material "mask_edge", that gives tiandao and _edge.
        /// </summary>
        private static Material BuildOne(string materialName, string frontPrefix, string bodyPrefix)
        {
            string lower = materialName.ToLowerInvariant();
            if (lower.Contains("gold")) return Gold();
            if (lower.Contains("glow")) return Glow();
            // Because "eye" is matched as a substring, any material name containing it gets the
            // dark pupil material.
            if (lower.Contains("pupil") || lower.Contains("eye")) return Pupil();

            string prefix; string suffix; bool faceLayer = false;
            if (lower.Contains("front")) { prefix = frontPrefix; suffix = "_front"; faceLayer = true; }
            else if (lower.Contains("back")) { prefix = bodyPrefix; suffix = "_back"; }
            else if (lower.Contains("edge")) { prefix = bodyPrefix; suffix = "_edge"; }
            else { prefix = bodyPrefix; suffix = "_front"; faceLayer = true; } // 未知名按正面贴图

            Material m = Base();
            // When no texture is found, the material keeps Base's plain settings without emission.
            Texture2D tex = DaoArt.LoadAny(TexDir, prefix, suffix);
            if (tex != null)
            {
                m.mainTexture = tex;
                // The same texture also drives emission at 55% grey, so the painted surface stays
                // visible when scene light is low.
                m.EnableKeyword("_EMISSION");
                m.SetTexture("_EmissionMap", tex);
                m.SetColor("_EmissionColor", new Color(0.55f, 0.55f, 0.55f));
            }

            if (faceLayer)
            {
                // The normal map is always looked up by the body prefix, even for front layers, so
                // hongmeng's face uses tiandao's normal texture.
                Texture2D normal = DaoArt.LoadAny(TexDir, bodyPrefix, "_normal");
                if (normal != null)
                {
                    m.EnableKeyword("_NORMALMAP");
                    m.SetTexture("_BumpMap", normal);
                    m.SetFloat("_BumpScale", 0.9f);
                }
            }
            m.name = "Dao_" + materialName;
            return m;
        }

        private static Material Base()
        {
            // Every material uses the built-in Standard shader, so the property names below are
            // Standard's.
            Material m = new Material(Shader.Find("Standard"));
            m.SetFloat("_Metallic", 0f);
            m.SetFloat("_Glossiness", 0.12f);
            return m;
        }

        private static Material Gold()
        {
            Material m = new Material(Shader.Find("Standard"));
            m.SetFloat("_Metallic", 0.9f);
            m.SetFloat("_Glossiness", 0.7f);
            m.color = new Color(0.86f, 0.68f, 0.26f);
            m.EnableKeyword("_EMISSION");
            m.SetColor("_EmissionColor", new Color(0.30f, 0.23f, 0.08f));
            m.name = "Dao_Gold";
            return m;
        }

        private static Material Glow()
        {
            Material m = new Material(Shader.Find("Standard"));
            m.color = new Color(0.25f, 0.18f, 0.12f);
            m.SetFloat("_Metallic", 0.2f);
            m.SetFloat("_Glossiness", 0.6f);
            m.EnableKeyword("_EMISSION");
            // Multiplying by 1.6 pushes the emission above 1 in the red channel, making this
            // material brighter than its albedo alone.
            m.SetColor("_EmissionColor", new Color(1.0f, 0.42f, 0.12f) * 1.6f);
            m.name = "Dao_Glow";
            return m;
        }

        private static Material Pupil()
        {
            Material m = new Material(Shader.Find("Standard"));
            m.color = new Color(0.03f, 0.02f, 0.04f);
            m.SetFloat("_Metallic", 0.30f);
            m.SetFloat("_Glossiness", 0.85f);
            m.name = "Dao_Pupil";
            return m;
        }
    }

    // ------------------------------------------------------------------
    //  OBJ 读取（只认顶点/法线/UV/面/usemtl，三角化，左手系）
    // ------------------------------------------------------------------
    public sealed class DaoModel
    {
        /// <summary>
        /// Submesh i of Mesh uses MaterialNames[i].
        /// </summary>
        public Mesh Mesh;
        public List<string> MaterialNames;
    }

    public static class DaoObj
    {
        /// <summary>
        /// Keyed by the relative path. A failed load is cached as null, so a missing or faceless
        /// file is not read again and keeps returning null.
        /// </summary>
        private static readonly Dictionary<string, DaoModel> Cache = new Dictionary<string, DaoModel>();

        public static DaoModel LoadModel(string relativePath)
        {
            DaoModel cached;
            // Returning the cached object means every caller shares the same Mesh instance.
            if (Cache.TryGetValue(relativePath, out cached)) return cached;

            string path = Path.Combine(Plugin.ModDirectory, relativePath);
            if (!File.Exists(path)) { Plugin.Log.LogWarning("[天道] 找不到模型：" + path); Cache[relativePath] = null; return null; }

            var positions = new List<Vector3>();
            var normals = new List<Vector3>();
            var uvs = new List<Vector2>();
            var outPos = new List<Vector3>();
            var outNorm = new List<Vector3>();
            var outUv = new List<Vector2>();
            var remap = new Dictionary<long, int>();
            var matNames = new List<string>();
            var indicesByMat = new Dictionary<string, List<int>>();
            var matIndexLists = new List<List<int>>();
            string current = "default";

            foreach (string raw in File.ReadLines(path))
            {
                // Lines shorter than two characters and comment lines are ignored. Tokens are
                // split on single spaces.
                if (raw.Length < 2 || raw[0] == '#') continue;
                string[] t = raw.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length == 0) continue;

                switch (t[0])
                {
                    case "v":
                        // Negating X converts OBJ's right-handed coordinates into Unity's
                        // left-handed ones. Normals get the same flip so they stay consistent with
                        // the positions.
                        if (t.Length >= 4) positions.Add(new Vector3(-Parse(t[1]), Parse(t[2]), Parse(t[3])));
                        break;
                    case "vn":
                        if (t.Length >= 4) normals.Add(new Vector3(-Parse(t[1]), Parse(t[2]), Parse(t[3])));
                        break;
                    case "vt":
                        if (t.Length >= 3) uvs.Add(new Vector2(Parse(t[1]), Parse(t[2])));
                        break;
                    case "usemtl":
                        // Faces before any usemtl line go to the "default" material.
                        current = (t.Length > 1) ? t[1] : "default";
                        break;
                    case "f":
                        // A face needs at least three vertex tokens; shorter ones are dropped.
                        if (t.Length < 4) break;
                        List<int> target;
                        // A material gets a submesh slot only when its first face appears, so a
                        // usemtl with no faces adds no slot, and slot order is first-face order.
                        if (!indicesByMat.TryGetValue(current, out target))
                        {
                            target = new List<int>();
                            indicesByMat[current] = target;
                            matNames.Add(current);
                            matIndexLists.Add(target);
                        }
                        int n = t.Length - 1;
                        int[] faceVerts = new int[n];
                        for (int i = 1; i < t.Length; i++)
                            faceVerts[i - 1] = Vertex(t[i], positions, normals, uvs, outPos, outNorm, outUv, remap);
                        // Fan triangulation from the first vertex with the winding reversed to
                        // offset the X mirror. A quad a,b,c,d gives triangles (a,c,b) and (a,d,c).
                        for (int i = 1; i < n - 1; i++) { target.Add(faceVerts[0]); target.Add(faceVerts[i + 1]); target.Add(faceVerts[i]); }
                        break;
                }
            }

            if (outPos.Count == 0) { Plugin.Log.LogWarning("[天道] 模型没有面：" + relativePath); Cache[relativePath] = null; return null; }
            // The object's original scale and offset are discarded here, and the model comes out
            // centred with height 1.
            NormalizeToUnit(outPos);

            Mesh mesh = new Mesh();
            // 32-bit indices allow meshes with more than 65535 vertices.
            mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh.SetVertices(outPos);
            if (outNorm.Count == outPos.Count) mesh.SetNormals(outNorm);
            if (outUv.Count == outPos.Count) mesh.SetUVs(0, outUv);
            mesh.subMeshCount = matIndexLists.Count;
            for (int i = 0; i < matIndexLists.Count; i++)
                mesh.SetTriangles(matIndexLists[i], i);
            if (outNorm.Count != outPos.Count) mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            DaoModel model = new DaoModel { Mesh = mesh, MaterialNames = matNames };
            Cache[relativePath] = model;
            Plugin.Log.LogInfo("[天道] 模型已加载 " + relativePath + " 顶点 " + outPos.Count + " 子网格 " + matIndexLists.Count + " (" + string.Join(",", matNames) + ")");
            return model;
        }

        /// <summary>
        /// Same as LoadModel but returns only the mesh, or null.
        /// </summary>
        public static Mesh Load(string relativePath)
        {
            DaoModel m = LoadModel(relativePath);
            return m == null ? null : m.Mesh;
        }

        /// <summary>
        /// Invariant culture makes "0.5" parse the same on systems whose locale uses a comma
        /// decimal separator.
        /// </summary>
        private static float Parse(string s) { return float.Parse(s, System.Globalization.CultureInfo.InvariantCulture); }

        /// <summary>
        /// Converts one "v/vt/vn" face token into an output vertex index. Each distinct combination
        /// of position, UV and normal gets its own output vertex, so a position used with two
        /// different UVs is split. A repeated combination reuses the earlier index through remap. A
        /// missing UV or normal becomes -1, and its slot is filled with zero.
        /// </summary>
        private static int Vertex(string token, List<Vector3> positions, List<Vector3> normals, List<Vector2> uvs,
            List<Vector3> outPos, List<Vector3> outNorm, List<Vector2> outUv, Dictionary<long, int> remap)
        {
            string[] parts = token.Split('/');
            int vi = Index(parts[0], positions.Count);
            int ti = (parts.Length > 1 && parts[1].Length > 0) ? Index(parts[1], uvs.Count) : -1;
            int ni = (parts.Length > 2 && parts[2].Length > 0) ? Index(parts[2], normals.Count) : -1;
            // The three indices are shifted by one, so that -1 becomes 0, and packed into separate
            // fields of one long. For example, vi 4, ti -1, ni 2 becomes 5<<42, 0 and 3.
            long key = ((long)(vi + 1) << 42) ^ ((long)(ti + 1) << 21) ^ (uint)(ni + 1);
            int existing;
            if (remap.TryGetValue(key, out existing)) return existing;
            int idx = outPos.Count;
            outPos.Add(positions[vi]);
            outNorm.Add(ni >= 0 ? normals[ni] : Vector3.zero);
            outUv.Add(ti >= 0 ? uvs[ti] : Vector2.zero);
            remap[key] = idx;
            return idx;
        }

        /// <summary>
        /// OBJ indices are 1-based, and negative values count back from the end of the list read so
        /// far. For example, 3 gives 2, and -1 with 10 entries gives 9.
        /// </summary>
        private static int Index(string s, int count)
        {
            int raw = int.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
            return raw > 0 ? raw - 1 : count + raw;
        }

        /// <summary>
        /// Moves the bounding-box centre to the origin and divides by the height, scaling all axes
        /// by the same factor. With Y spanning 0 to 2 and X spanning -1 to 1, point (1,2,0) becomes
        /// (0.5,0.5,0). The 0.0001 floor prevents division by zero for a flat model.
        /// </summary>
        private static void NormalizeToUnit(List<Vector3> points)
        {
            if (points.Count == 0) return;
            Vector3 mn = points[0], mx = points[0];
            foreach (var p in points) { mn = Vector3.Min(mn, p); mx = Vector3.Max(mx, p); }
            Vector3 center = (mn + mx) * 0.5f;
            float h = Mathf.Max(mx.y - mn.y, 0.0001f);
            for (int i = 0; i < points.Count; i++) points[i] = (points[i] - center) / h;
        }
    }
}
