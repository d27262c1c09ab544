/*
 * Places a facility on the camp grid and drives its on-screen life. It binds an
 * Island.Model.Content, loads that model's prefab asynchronously, positions it at half a world
 * unit per cell and marks the grid cells it covers. Building and upgrading are state changes on
 * the model. This class mirrors them with a scaffold, particles, local notifications and Grid
 * events, and ManagedUpdate ends timed work once CompleteDate passes. Moving, rotating and storing
 * ask the model first, then revert or tear down the view depending on its answer. One static post
 * effect, shared by all instances, tints or outlines the facility being touched or placed.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using UniRx;
using DG.Tweening;
using Island.Model;

namespace Island.Base {
    public abstract class GridContent : MonoBehaviour, IDisposable {
        /// <summary>
        /// Awake finds these children by name, so a prefab without them leaves the containers null.
        /// </summary>
        protected const string ConstructionName = "Scaffold";
        protected const string ModelName = "Model";

        /// <summary>
        /// Fetched by the first Awake and cleared by Dispose; the next Awake after that fetches it
        /// again.
        /// </summary>
        protected static nk_PostFX_FakeHDR SelectionFX;
        protected Island.Model.Content model;
        public Island.Model.Content Model {
            get { return model; }
            private set { model = value; }
        }
        /// <summary>
        /// Setup overwrites this only when it finds a Grid on an ancestor.
        /// </summary>
        public Grid Grid;

        protected GameObject myGameObject;
        protected Transform myTransform;
        protected Transform modelContainer;
        protected Transform scaffoldContainer;
        protected BoxCollider boxCollider;
        protected GameObject completionParticle;
        protected GameObject buildingParticle;
        protected GameObject TapParticle;
        protected GameObject scaffold;
        protected GameObject modelGameObject;
        /// <summary>
        /// Remembers the last layer given to ApplyLayer, so a model or scaffold that finishes
        /// loading later gets the same layer.
        /// </summary>
        protected int currentLayer;
        /// <summary>
        /// Stays true while SelectMotion's bounce is playing, so a second tap cannot start an
        /// overlapping sequence.
        /// </summary>
        protected bool isMotion;
        protected DG.Tweening.Tween playingTween;
        /// <summary>
        /// Holds the notification pair for the current build or upgrade; disposing it drops both
        /// notifications.
        /// </summary>
        protected UniRx.CompositeDisposable pushDisposable;

        /// <summary>
        /// Writing these sizes only changes the model; it does not move, recolor or re-mark cells.
        /// </summary>
        public int SizeX {
            get { return this.Model.width; }
            set { this.Model.width = value; }
        }

        public int SizeZ {
            get { return this.Model.height; }
            set { this.Model.height = value; }
        }

        public double SizeY {
            get { return this.Model.tall; }
            set { this.Model.tall = value; }
        }

        /// <summary>
        /// Draw order among the camp's facilities; lower draws first.
        /// </summary>
        public int DrawOrder { get; set; }

        /// <summary>
        /// Writes are passed to Util.Range with the bounds 0 and Grid.X minus width, so with Grid.X
        /// 40 and width 4 the upper bound is 36. Every write also repositions and recolors the
        /// facility.
        /// </summary>
        public int X {
            get { return this.Model.ClientX; }
            set {
                this.Model.ClientX = Util.Range(value, 0, Grid.X - this.Model.width);
                UpdatePosition();
            }
        }

        public int Z {
            get { return this.Model.ClientZ; }
            set {
                this.Model.ClientZ = Util.Range(value, 0, Grid.Z - this.Model.height);
                UpdatePosition();
            }
        }

        public List<Cell> Cells { get; set; }

        public Transform Transform { get { return myTransform; } }

        public virtual string Name {
            get { return Model.Master.name; }
        }

        /// <summary>
        /// Notifications, the countdown panel and the tap actions in Select apply only while this
        /// is true.
        /// </summary>
        protected bool IsBase { get { return SceneManager.Instance.CurrentScene == Scene.Base; } }

        // Colors
        protected int colorStateLevel = 1;
        /// <summary>
        /// Touching is a faint white and error is half-transparent red. Puttable has a clear fill
        /// and relies on an outline instead.
        /// </summary>
        protected readonly Color TouchingColor = new Color(1.0f, 1.0f, 1.0f, 0.4f);
        protected readonly Color PuttableColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        protected readonly Color ErrorColor = new Color(1.0f, 0.0f, 0.0f, 0.5f);
        protected readonly Color DefaultColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);

        /// <summary>
        /// A Change call takes effect only when colorStateLevel is at most its own level, or when
        /// forced. Puttable and Error sit at 2 and Touching and Default at 1. So Puttable and Error
        /// can replace each other freely, but leaving them for Touching or Default needs force.
        /// </summary>
        protected class ColorState {
            public const int Touching = 1;
            public const int Puttable = 2;
            public const int Error = 2;
            public const int Default = 1;
        }

        /// <summary>
        /// DragStart saves the position here, and RevertMove restores it when the model rejects a
        /// move.
        /// </summary>
        protected int beforeX;
        protected int beforeZ;

        /// <summary>
        /// Setup runs before myTransform is cached, which is why Setup reads base.transform
        /// directly.
        /// </summary>
        protected virtual void Awake() {
            if (SelectionFX == null) {
                SelectionFX = nk_PostFX_FakeHDR.Instance;
                SelectionFX.selectionShader = false;
                SelectionFX.selectionfactor = 1;
            }
            Setup();

            Cells = new List<Cell>();
            myGameObject = this.gameObject;
            myTransform = this.transform;
            modelContainer = myTransform.Find(ModelName);
            scaffoldContainer = myTransform.Find(ConstructionName);
            boxCollider = GetComponent<BoxCollider>();
        }

        /// <summary>
        /// The search starts at the parent and climbs, keeping the first Grid it finds.
        /// </summary>
        public virtual void Setup() {
            for (var p = base.transform.parent; p != null; p = p.parent) {
                var temp = p.GetComponent<Grid>();
                if (temp != null) {
                    this.Grid = temp;
                    break;
                }
            }
        }

        /// <summary>
        /// Assigning X and Z their own values runs the setters, which bound, place and recolor the
        /// facility. The prefab load is not awaited. The switch rebuilds the scaffold, effects or
        /// notifications for a facility that was mid-build or mid-upgrade; other states need
        /// nothing.
        /// </summary>
        public virtual void SetModel(Island.Model.Content model) {
            Model = model;
            Load3DModel();
            X = Model.ClientX;
            Z = Model.ClientZ;
            ApplyRotation();

            switch (Model.State) {
                case Island.Model.Content.FacilityState.Building:
                    BuildResume();
                    break;
                case Island.Model.Content.FacilityState.Completion:
                    BuildEnd();
                    break;
                case Island.Model.Content.FacilityState.Upgrading:
                    UpgradeResume();
                    break;
                case Island.Model.Content.FacilityState.UpgradeCompletion:
                    UpgradeEnd();
                    break;
            }
        }

        /// <summary>
        /// The path depends on obj_id and obj_lv, so a level change loads a different prefab. The
        /// old model is destroyed right away, and again in the callback in case another load
        /// finished first. The new instance is reset to the container's origin and then given the
        /// stored layer.
        /// </summary>
        protected virtual IObservable<Unit> Load3DModel() {
            if (modelGameObject != null) {
                GameObject.Destroy(modelGameObject);
            }

            var path = string.Format("Prefabs/Base/Facilities/prefab_{0}_{1}", Model.obj_id, Model.obj_lv);
            var prefabLoadObservable = Island.Pool.LoadFromBundleAsync<GameObject>(path);
            prefabLoadObservable.Subscribe(prefab => {
                var model = GameObject.Instantiate(prefab) as GameObject;
                model.transform.parent = modelContainer;
                model.transform.localPosition = Vector3.zero;
                model.transform.localScale = Vector3.one;
                model.transform.localRotation = Quaternion.identity;
                if (this.modelGameObject != null) {
                    GameObject.Destroy(this.modelGameObject);
                }
                this.modelGameObject = model;
                this.ApplyLayer();
            });
            return prefabLoadObservable.Select(_ => Unit.Default);
        }

        /// <summary>
        /// Outside the Base scene only the status panel opens. In Base, running work shows its
        /// countdown, finished work is collected by the tap, and an idle facility bounces.
        /// </summary>
        public virtual void Select() {
            if (IsBase) {
                switch (Model.State) {
                    case Island.Model.Content.FacilityState.Building:
                    case Island.Model.Content.FacilityState.Upgrading:
                        ShowBuildRemainingTime();
                        break;

                    case Island.Model.Content.FacilityState.Completion:
                        BuildCompletion();
                        break;

                    case Island.Model.Content.FacilityState.UpgradeCompletion:
                        UpgradeCompletion();
                        break;

                    case Island.Model.Content.FacilityState.Default:
                        SelectMotion();
                        break;
                }
            }
            UI.Base.GridContentStatus.Instance.Init(this);
        }

        /// <summary>
        /// Plays four bounces of shrinking size (1.15 down to 1.025), each leg a little longer,
        /// 1.84 seconds in total. isMotion is cleared when the tween's observable emits.
        /// </summary>
        protected void SelectMotion() {
            if (isMotion) return;
            isMotion = true;
            playingTween = DG.Tweening.DOTween.Sequence()
                .Append(this.modelContainer.DOScale(new Vector3(1.15f, 1.15f, 1.15f), 0.2f))
                .Append(this.modelContainer.DOScale(Vector3.one, 0.2f))
                .Append(this.modelContainer.DOScale(new Vector3(1.1f, 1.1f, 1.1f), 0.22f))
                .Append(this.modelContainer.DOScale(Vector3.one, 0.22f))

                .Append(this.modelContainer.DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.24f))
                .Append(this.modelContainer.DOScale(Vector3.one, 0.24f))

                .Append(this.modelContainer.DOScale(new Vector3(1.025f, 1.025f, 1.025f), 0.26f))
                .Append(this.modelContainer.DOScale(Vector3.one, 0.26f))
                .Play();
            playingTween.AsObservable().Subscribe(_ => {
                isMotion = false;
            });
        }

        public virtual void Unselect() {
            if (IsBase) {
                UI.Base.RemainingTime.Instance.Hide();
            }
            UI.Base.GridContentStatus.Instance.Hide();
        }

        /// <summary>
        /// Does nothing before SetModel. When CompleteDate is earlier than Timer.NowDateTime for a
        /// Building or Upgrading facility, the matching End method runs without a tap; the reward
        /// waits for the tap handled in Select.
        /// </summary>
        public virtual void ManagedUpdate() {
            if (model == null) return;
            if (Model.State == Island.Model.Content.FacilityState.Building ||
                Model.State == Island.Model.Content.FacilityState.Upgrading) {
                if (Model.CompleteDate.Value < Timer.NowDateTime()) {
                    if (Model.State == Island.Model.Content.FacilityState.Building) {
                        BuildEnd();
                    }
                    else if (Model.State == Island.Model.Content.FacilityState.Upgrading) {
                        UpgradeEnd();
                    }
                }
            }
        }

        /// <summary>
        /// The grid is centered on its parent, so the offset moves the origin to the grid's corner
        /// and the footprint's center is added on. With Grid.X 40, X 10 and width 4, the offset -10
        /// plus 5 and 1 gives local x -4.
        /// </summary>
        protected virtual void UpdatePosition() {
            Vector3 offset = new Vector3(-(float)Grid.X / 2f * 0.5f, 0, -(float)Grid.Z / 2f * 0.5f);
            myTransform.localPosition = offset + new Vector3((X * 0.5f) + (Model.width / 2f) * 0.5f, 0, (Z * 0.5f) + (Model.height / 2f) * 0.5f);
            ApplyPuttableColor();
        }

        /// <summary>
        /// Puttable and Error hold the highest level, so this call always takes effect. The
        /// selection effect therefore stays on until something forces the default tint, as
        /// AddToGrid, BuildStart, DragEnd and Restore do.
        /// </summary>
        protected virtual void ApplyPuttableColor() {
            if (CanAddToGrid()) ChangeToPuttableColor();
            else ChangeToErrorColor();
        }

        /// <summary>
        /// Collects free cells in a border distance cells wide around the footprint. With X 5,
        /// width 2 and distance 1, x runs from 4 to 7. The exclusive upper limits are capped at
        /// Grid.X - 1 and Grid.Z - 1.
        /// </summary>
        public virtual List<Cell> GetDelegateCells(int distance = 1) {
            List<Cell> list = new List<Cell>();
            for (int x = Math.Max(0, X - distance); x < Math.Min(Grid.X - 1, X + Model.width + distance); x++) {
                for (int z = Math.Max(0, Z - distance); z < Math.Min(Grid.Z - 1, Z + Model.height + distance); z++) {
                    Cell cell = Grid.Cells[x][z];
                    if (Cells.IndexOf(cell) == -1 && cell.Content == null) {
                        list.Add(Grid.Cells[x][z]);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Integer division happens before rounding, so the average floors: cells at X 3 and 4 give
        /// 7 / 2 = 3. An empty Cells list divides by zero. No cell at the averaged pair returns
        /// null, and more than one makes SingleOrDefault throw.
        /// </summary>
        public virtual Cell GetCenterCell() {
            int sumX = Util.Sum(Cells.Select(c => c.X));
            int sumZ = Util.Sum(Cells.Select(c => c.Z));
            return Cells.Where(c => c.X == Mathf.RoundToInt(sumX / Cells.Count)).Where(c => c.Z == Mathf.RoundToInt(sumZ / Cells.Count)).SingleOrDefault();
        }

        /// <summary>
        /// Returns the offset from the footprint center to the first cell. With no cells it is
        /// worked out from size: for 4 by 4 that is -1 plus 0.25 per axis, giving (-0.75, 0,
        /// -0.75).
        /// </summary>
        public virtual Vector3 GetToLeftCorner() {
            Cell cell = Cells.FirstOrDefault();
            if (cell == null)
                return -Vector3.right * SizeX / 2f * 0.5f + -Vector3.forward * SizeZ / 2f * 0.5f + Vector3.right * 0.25f + Vector3.forward * 0.25f;
            var centerCell = GetCenterCell();
            return cell.GetPosition() - centerCell.GetPosition();
        }

        /// <summary>
        /// The model's rule runs first, and its reason is passed out unchanged. After that, every
        /// footprint cell must be empty or already hold this facility, so a placed facility can
        /// test its own spot. The indexing relies on the X and Z setters having kept the footprint
        /// in range.
        /// </summary>
        public bool CanAddToGrid(out Reason.CanNotAddContent reason) {
            if (!Model.CanAddTo(Grid.MapModel, out reason)) {
                Debug.Log(reason);
                return false;
            }
            for (int x = X; x < X + Model.width; x++) {
                for (int z = Z; z < Z + Model.height; z++) {
                    if (Grid.Cells[x][z].Content != null && Grid.Cells[x][z].Content != this) {
                        reason = Reason.CanNotAddContent.NoSpace;
                        return false;
                    }
                }
            }
            reason = Reason.CanNotAddContent.None;
            return true;
        }

        public bool CanAddToGrid() {
            Reason.CanNotAddContent reason = Reason.CanNotAddContent.None;
            return CanAddToGrid(out reason);
        }

        /// <summary>
        /// Old references are removed before the cells are claimed again, so a move leaves no stale
        /// cells. A failed check leaves the grid and map model untouched.
        /// </summary>
        public bool AddToGrid(out Reason.CanNotAddContent reason) {
            if (!CanAddToGrid(out reason)) return false;
            if (Grid.ContentExist(this)) Grid.RemoveContentReference(this);
            for (int x = X; x < X + Model.width; x++) {
                for (int z = Z; z < Z + Model.height; z++) {
                    Cells.Add(Grid.Cells[x][z]);
                    Grid.Cells[x][z].Content = this;
                }
            }
            // Registered under this GameObject, and only after the cells are claimed.
            Grid.Contents.Add(gameObject, this);
            ChangeToDefaultColor(true);
            reason = Reason.CanNotAddContent.None;
            Grid.MapModel.Add(Model);
            return true;
        }

        public bool AddToGrid() {
            Reason.CanNotAddContent reason = Reason.CanNotAddContent.None;
            return AddToGrid(out reason);
        }

        /// <summary>
        /// Grid and map model forget the facility first. Unity's Destroy takes effect at the end of
        /// the frame, so Unselect still runs.
        /// </summary>
        public virtual void RemoveFromGrid() {
            Grid.RemoveContentReference(this);
            Grid.MapModel.Remove(Model);
            GameObject.Destroy(myGameObject);
            Unselect();
        }

        public virtual UI.Base.GridContentMovingMenu PrepareForMoving() {
            var menu = UI.Base.GridContentMovingMenu.Create();
            menu.SetTrackingTarget(this);
            return menu;
        }

        /// <summary>
        /// Passing true for store picks PrepareForRestore instead of PrepareForBuilding; either way
        /// a tracking building menu is returned.
        /// </summary>
        public virtual UI.Base.GridContentBuildingMenu PrepareForBuilding(bool store) {
            if (store) {
                Model.State = Island.Model.Content.FacilityState.PrepareForRestore;
            }
            else {
                Model.State = Island.Model.Content.FacilityState.PrepareForBuilding;
            }
            var menu = UI.Base.GridContentBuildingMenu.Create();
            menu.SetTrackingTarget(this);
            return menu;
        }

        /// <summary>
        /// Nothing visible happens unless the model accepts the start against the map model. Farms
        /// get their own sound.
        /// </summary>
        public bool BuildStart() {
            if (Model.BuildStart(Grid.MapModel)) {
                if (model.Type == Content.FacilityType.Farm) {
                    SoundManager.Instance.PlaySE("Sounds/Base/SE/87");
                }
                else {
                    SoundManager.Instance.PlaySE("Sounds/Base/SE/5");
                }
                BuildResume();
                ShowBuildRemainingTime();
                ChangeToDefaultColor(true);
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Used both for a fresh start and by SetModel. In Base, any earlier notification pair is
        /// disposed first, then two are registered for CompleteDate with the 30-minute and 24-hour
        /// timings.
        /// </summary>
        protected void BuildResume() {
            Model.BuildResume();
            ShowScaffold();
            ShowBuildingEffect();
            Grid.OnBuildStart.OnNext(this);
            if (IsBase) {
                if (pushDisposable != null)
                    pushDisposable.Dispose();
                pushDisposable = new UniRx.CompositeDisposable();
                LocalPushController.Instance.Register(Model.CompleteDate.Value, LocalPushController.Timing.After30Minutes, LocalPushController.Priority.Second, "施設が出来たよ！", "作成していた施設が出来上がったよ！\n見に行ってみよう！").AddTo(pushDisposable);
                LocalPushController.Instance.Register(Model.CompleteDate.Value, LocalPushController.Timing.After24Hours, LocalPushController.Priority.Second, "施設が出来たよ！", "施設が出来上がったし新しいアイテムを\n作れるようになったかも？キャンプに行こう！").AddTo(pushDisposable);
            }
        }

        /// <summary>
        /// OnBuildEnd fires before Model.BuildEnd, so subscribers see the model before that call.
        /// The completion effect stays until BuildCompletion collects it.
        /// </summary>
        protected void BuildEnd() {
            ShowCompletionEffect();
            HideScaffold();
            HideBuildingEffect();
            Grid.OnBuildEnd.OnNext(this);
            Model.BuildEnd();
            if (IsBase) {
                if (pushDisposable != null) {
                    pushDisposable.Dispose();
                    pushDisposable = null;
                }
            }
        }

        /// <summary>
        /// The reward is given only if the model confirms collection. The master exp goes through
        /// DiaEffectManager and is added at this position.
        /// </summary>
        protected virtual void BuildCompletion() {
            if (Model.BuildCompleteion()) {
                SoundManager.Instance.PlaySE("Sounds/Base/SE/6");
                var exp = DiaEffectManager.Instance.GetRewardCurrentExp(Model.Master.exp);
                Island.Model.User.Instance.AddExp(exp, transform.position);
                HideCompletionEffect();
                BuildingEndEffect();
                Grid.OnBuildCompletedByTap.OnNext(this);
            }
        }

        /// <summary>
        /// Follows the same flow as BuildStart, but with no map check and no tint change.
        /// </summary>
        public virtual bool UpgradeStart() {
            if (model.UpgradeStart()) {
                if (model.Type == Content.FacilityType.Farm) {
                    SoundManager.Instance.PlaySE("Sounds/Base/SE/87");
                }
                else {
                    SoundManager.Instance.PlaySE("Sounds/Base/SE/5");
                }
                UpgradeResume();
                ShowBuildRemainingTime();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The prefab is reloaded after Model.UpgradeResume because its path depends on obj_lv; the
        /// scaffold then hides it.
        /// </summary>
        protected void UpgradeResume() {
            Model.UpgradeResume();
            Load3DModel();
            ShowScaffold();
            ShowBuildingEffect();
            if (IsBase) {
                if (pushDisposable != null)
                    pushDisposable.Dispose();
                pushDisposable = new UniRx.CompositeDisposable();
                LocalPushController.Instance.Register(Model.CompleteDate.Value, LocalPushController.Timing.After30Minutes, LocalPushController.Priority.Second, "施設が出来たよ！", "作成していた施設が出来上がったよ！\n見に行ってみよう！").AddTo(pushDisposable);
                LocalPushController.Instance.Register(Model.CompleteDate.Value, LocalPushController.Timing.After24Hours, LocalPushController.Priority.Second, "施設が出来たよ！", "施設が出来上がったし新しいアイテムを\n作れるようになったかも？キャンプに行こう！").AddTo(pushDisposable);
            }
        }

        /// <summary>
        /// Unlike BuildEnd, the notifications are disposed in any scene and no Grid event is
        /// raised.
        /// </summary>
        protected virtual void UpgradeEnd() {
            Model.UpgradeEnd();
            ShowCompletionEffect();
            HideBuildingEffect();
            HideScaffold();
            if (pushDisposable != null) {
                pushDisposable.Dispose();
                pushDisposable = null;
            }
        }

        protected virtual void UpgradeCompletion() {
            if (Model.UpgradeCompletion()) {
                SoundManager.Instance.PlaySE("Sounds/Base/SE/6");
                var exp = DiaEffectManager.Instance.GetRewardCurrentExp(Model.Master.exp);
                Island.Model.User.Instance.AddExp(exp, transform.position);
                HideCompletionEffect();
                ShowUpgradeEffect();
            }
        }

        /// <summary>
        /// A footprint with either side 4 or less uses the 2x2 scaffold scaled by size / 4; larger
        /// ones use the 3x3 scaffold scaled by size / 6. So 4 by 4 and 6 by 6 both get scale 1, and
        /// 2 by 6 gets (0.5, 1, 1.5).
        /// </summary>
        protected void ShowScaffold() {
            modelContainer.gameObject.SetActive(false);
            scaffoldContainer.gameObject.SetActive(true);
            string prefabPath = null;
            var prefabScale = new Vector3();
            if (Model.width <= 4 || Model.height <= 4) {
                prefabPath = "Prefabs/Base/Facilities/prefab_construction_2x2";
                prefabScale = new Vector3(model.width / 4f, 1f, model.height / 4f);
            }
            else {
                prefabPath = "Prefabs/Base/Facilities/prefab_construction_3x3";
                prefabScale = new Vector3(model.width / 6f, 1f, model.height / 6f);
            }
            Island.Pool.LoadFromBundleAsync<GameObject>(prefabPath).Subscribe(prefab => {
                this.scaffold = GameObject.Instantiate(prefab) as GameObject;
                this.scaffold.transform.parent = myTransform.Find(ConstructionName);
                this.scaffold.transform.localPosition = Vector3.zero;
                this.scaffold.transform.localScale = prefabScale;
                this.scaffold.transform.localRotation = Quaternion.identity;
                this.ApplyLayer();
            });
        }

        protected void HideScaffold() {
            modelContainer.gameObject.SetActive(true);
            scaffoldContainer.gameObject.SetActive(false);
        }

        /// <summary>
        /// The position is set before parenting, and transform.parent keeps world position, so the
        /// particle sits at the facility. Its scale is half the cell counts.
        /// </summary>
        protected void ShowCompletionEffect() {
            var particle = Util.Instantiate("FX/Fx_Harvest");
            particle.transform.position = myTransform.position;
            particle.transform.parent = myTransform;
            particle.transform.localScale = new Vector3(model.width / 2f, (float)model.tall / 2f, model.height / 2f);
            completionParticle = particle;
        }

        protected void ShowBuildingEffect() {
            var particle = Util.Instantiate("FX/801901_building_sparks");
            particle.transform.position = myTransform.position;
            particle.transform.parent = myTransform;
            particle.transform.localScale = new Vector3(model.width / 2f, 1f, model.height / 2f);
            buildingParticle = particle;
        }

        /// <summary>
        /// The upgrade and build-complete effects share TapParticle.
        /// </summary>
        protected void ShowUpgradeEffect() {
            var particle = Util.Instantiate("FX/802101_build_upgraded");
            particle.transform.position = myTransform.position;
            particle.transform.parent = myTransform;
            particle.transform.localScale = new Vector3(model.width / 2f, 1f, model.height / 2f);
            TapParticle = particle;
        }

        protected void BuildingEndEffect() {
            var particle = Util.Instantiate("FX/802001_build_complete");
            particle.transform.position = myTransform.position;
            particle.transform.parent = myTransform;
            particle.transform.localScale = new Vector3(model.width / 2f, 1f, model.height / 2f);
            TapParticle = particle;
        }

        protected void HideCompletionEffect() {
            GameObject.Destroy(completionParticle);
        }

        protected void HideBuildingEffect() {
            GameObject.Destroy(buildingParticle);
        }

        /// <summary>
        /// The start is CompleteDate minus need_time seconds, so 12:00 with need_time 3600 starts
        /// at 11:00.
        /// </summary>
        protected virtual void ShowBuildRemainingTime() {
            var completeDate = this.Model.CompleteDate.Value;
            var fromDate = completeDate.AddSeconds(-1 * Model.Master.need_time);
            UI.Base.RemainingTime.Instance.Show(this, fromDate, completeDate);
        }

        /// <summary>
        /// Selection moves the model and scaffold to layer 10 and switches on the shared shader;
        /// DisableSelection reverts both.
        /// </summary>
        protected virtual void EnableSelection() {
            ApplyLayer(10);
            SelectionFX.selectionShader = true;
        }

        protected virtual void DisableSelection() {
            ApplyLayer(0);
            SelectionFX.selectionShader = false;
        }

        protected void ApplyLayer() {
            ApplyLayer(currentLayer);
        }

        /// <summary>
        /// Stores the layer even when neither object exists yet, so later loads pick it up.
        /// </summary>
        protected void ApplyLayer(int layer) {
            currentLayer = layer;
            if (modelGameObject != null) modelGameObject.layer = currentLayer;
            if (scaffold != null) scaffold.layer = currentLayer;
        }

        public virtual void ChangeToTouchingColor(bool force = false) {
            if (colorStateLevel <= ColorState.Touching || force) {
                colorStateLevel = ColorState.Touching;
                EnableSelection();
                SelectionFX.inColor = TouchingColor;
                SelectionFX.lineSize = 0;
            }
        }

        public virtual void ChangeToErrorColor(bool force = false) {
            if (colorStateLevel <= ColorState.Error || force) {
                colorStateLevel = ColorState.Error;
                EnableSelection();
                SelectionFX.inColor = ErrorColor;
                SelectionFX.lineSize = 0f;
            }
        }

        /// <summary>
        /// Puttable is the only tint drawn as an outline, with lineSize 0.5.
        /// </summary>
        public virtual void ChangeToPuttableColor(bool force = false) {
            if (colorStateLevel <= ColorState.Puttable || force) {
                colorStateLevel = ColorState.Puttable;
                EnableSelection();
                SelectionFX.inColor = PuttableColor;
                SelectionFX.lineSize = 0.5f;
            }
        }

        public virtual void ChangeToDefaultColor(bool force = false) {
            if (colorStateLevel <= ColorState.Default || force) {
                colorStateLevel = ColorState.Default;
                DisableSelection();
                SelectionFX.inColor = Color.clear;
                SelectionFX.lineSize = 0f;
            }
        }

        /// <summary>
        /// Saves the position for RevertMove before the model starts the move.
        /// </summary>
        public void DragStart() {
            beforeX = X;
            beforeZ = Z;
            Model.MoveStart();
            if (CanAddToGrid())
                ChangeToPuttableColor();
            else
                ChangeToErrorColor();
        }

        /// <summary>
        /// The model answers asynchronously, and a false answer calls RevertMove. The default tint
        /// is forced at once, without waiting.
        /// </summary>
        public void DragEnd() {
            Unselect();
            Model.MoveEnd().Subscribe(ret => {
                if (!ret) RevertMove();
            });
            ChangeToDefaultColor(true);
        }

        /// <summary>
        /// Reassigning X and Z through their setters moves and recolors the view after the model
        /// reverts.
        /// </summary>
        public void RevertMove() {
            Model.RevertMove();
            X = beforeX;
            Z = beforeZ;
            this.ApplyRotation();
        }

        /// <summary>
        /// The GameObject is destroyed only when the model agrees to store.
        /// </summary>
        public bool Store() {
            var ret = Model.Store();
            if (ret) RemoveFromGrid();
            return ret;
        }

        public bool Restore() {
            bool ret = Model.Restore();
            ChangeToDefaultColor(true);
            return ret;
        }

        /// <summary>
        /// Turns the footprint 90 degrees about its center. Each corner offset is rotated by -90
        /// degrees, shifted back by the center and rounded, and the smallest results become X and
        /// Z. With X 2, Z 3, width 4 and height 2, the center is (4, 4) and the corners land on x 3
        /// or 5 and z 2 or 6, giving X 3 and Z 2. Rounding absorbs cos(-π/2) not being exactly zero
        /// in float.
        /// </summary>
        public void Rotate() {
            var sin = Mathf.Sin(-Mathf.PI / 2f);
            var cos = Mathf.Cos(-Mathf.PI / 2f);
            var w = Model.width / 2f;
            var h = Model.height / 2f;
            var centerX = X + w;
            var centerZ = Z + h;
            var centers = new XZPair<float, float>[] {
                new XZPair<float, float>(-w, -h),
                new XZPair<float, float>(-w, h),
                new XZPair<float, float>(w, h),
                new XZPair<float, float>(w, -h),
            }.Select(p => new XZPair<int, int>(Mathf.RoundToInt(p.x * cos - p.z * sin + centerX), Mathf.RoundToInt(p.x * sin + p.z * cos + centerZ)));
            // This runs before X and Z are set, so their bounds use the model's size after
            // rotating. The deferred corner query reads only locals captured earlier.
            Model.Rotate();
            X = centers.Select(p => p.x).Min();
            Z = centers.Select(p => p.z).Min();
            ApplyRotation();
            ApplyPuttableColor();
            UpdatePosition();
        }

        /// <summary>
        /// Face counts quarter turns. A 4 by 4 footprint that is 3 tall gets collider size (2, 1.5,
        /// 2) and a center height of 0.75, so the box rests on the ground.
        /// </summary>
        protected virtual void ApplyRotation() {
            modelContainer.localRotation = scaffoldContainer.localRotation = Quaternion.Euler(0,90 * Model.Face,0);
            boxCollider.size = new Vector3(SizeX * 0.5f, (float)SizeY * 0.5f, SizeZ * 0.5f);
            boxCollider.center = new Vector3(0, (float)SizeY / 2f * 0.5f, 0);
        }

        /// <summary>
        /// Clearing the static effect affects every instance until another Awake fetches it. A null
        /// model makes ManagedUpdate return early.
        /// </summary>
        public void Dispose() {
            SelectionFX = null;
            model = null;
            GameObject.Destroy(modelGameObject);
        }

        protected virtual void OnDestroy() {

        }

    }
}
