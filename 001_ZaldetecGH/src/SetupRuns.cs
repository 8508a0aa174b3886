/*
 * Builds a Grasshopper component that turns a Pollination recipe into a run plan. A recipe is
 * fetched by owner, name and tag from a dialog, a menu text box or a saved document. One input
 * parameter is generated per recipe input, and each solve reads those parameters into job
 * arguments and outputs a RunPlan. GenRecipeComponent sets the loaded recipe, project and icon and
 * rebuilds the parameters; SolveInstance and CollectUserInputs read that state, and Write/Read
 * persist it. Recipe parameters are inserted ahead of the optional user-inputs parameter, which is
 * then read from the last input slot.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

using PollinationSDK.Api;
using PollinationSDK;
using PollinationSDK.Functions.Oauth2;
using Zaldetec.UI;
using Zaldetec.UI.Info;
using Core;
using Pollination.RhinoHandlers;
using PollinationSDK.Interface.Io.Inputs;
using PollinationSDK.Helpers;
using PollinationSDK.Interface.Io.Outputs;
using PollinationSDK.Client;
using GH_IO.Serialization;
using PollinationSDK.Enums;
using Rhino.UI;

namespace Zaldetec.GH
{
  /// <summary>
  /// The IGH_VariableParameterComponent members all refuse edits, so users cannot add or remove
  /// inputs while this code still rebuilds them when a recipe loads.
  /// </summary>
  public class SetupRuns : BaseComponent, IGH_VariableParameterComponent, IDoubleClickableComponent
  {
    /// <summary>
    /// Both project properties yield null until a project has been chosen.
    /// </summary>
    public string ProjectOwner => _project?.Owner.Name;
    public string ProjectName => _project?.Name;

    /// <summary>
    /// Set to true on copies made by Extract Static Recipe; such components keep their recipe, skip
    /// the login greeting and ignore double-clicks and the recipe-browsing menu items.
    /// </summary>
    internal bool _isStaticComponent { get; set; }
    /// <summary>
    /// Null until a recipe is loaded; while it is null on a non-static component, SolveInstance
    /// only shows a login or greeting message.
    /// </summary>
    RecipeInfo _userRecipe { get; set; }
    /// <summary>
    /// Project passed into each RunPlan; when none is set, entering a recipe by name or opening the
    /// dialog falls back to the current user's "demo" project.
    /// </summary>
    Project _project { get; set; }
    UserPrivate _currentUser => PollinationSDK.Helper.CurrentUser;
    public string ParamName_UserInputs => "_user_inputs_";
    /// <summary>
    /// Replaced by the downloaded recipe icon and written with the document so the custom icon
    /// survives reopening.
    /// </summary>
    System.Drawing.Bitmap _bitmapIcon { get; set; } = Resource.Recipe;
    public SetupRuns() : base("Setup Runs", "Setup Runs",
      "Set up a Pollination runs for a job. Double click on the component to start loading a recipe.",
      "Pollination", "Pollination")
    { }
    public override Grasshopper.Kernel.GH_Exposure Exposure => GH_Exposure.primary;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddGenericParameter(
        ParamName_UserInputs,
        ParamName_UserInputs,
        "Use User Inputs component to provide additional inputs for the run. " +
        "These inputs are useful to add the implicit values that you have used to prepare the input " +
        "model. For instance you can use this input to add a name for each run or add a filed for window " +
        "to wall ratio in your model.",
        GH_ParamAccess.item
      );
      // Optional so a run can be built from recipe inputs alone.
      pManager[0].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddGenericParameter(
        "run",
        "run",
        "A Pollination run that is for Pollination Job component to execute on the Pollination " +
        "cloud or your local machine. You can use CheckJobStatus to monitor each job.",
        GH_ParamAccess.item);
    }

    protected override void BeforeSolveInstance()
    {
      base.BeforeSolveInstance();
      // Without a recipe there is nothing to show, so the message set by SolveInstance stays.
      if (_userRecipe == null) { return; }

      UpdateMessageWithRecipeInfo();
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      if (_userRecipe == null && !_isStaticComponent)
      {
        if (_currentUser == null)
        {
          Message = "Login First!";
          return;
        }
        Message = $"Hi {_currentUser.Username}! :)";
        return;
      }

      try
      {
        var inputs = CollectUserInputs(DA);

        UserInputSet userInputs = null;
        // GenRecipeComponent inserts recipe parameters before the user-inputs parameter, so that
        // parameter is the last input.
        DA.GetData(Params.Input.Count-1, ref userInputs);
        var inputFromRecipe = _userRecipe.Inputs.Select(e => e.Name);

        if (userInputs!=null && userInputs.UserInputs.Any())
        {
          foreach (var item in userInputs.UserInputs)
          {
            // A user input sharing a recipe input's name would give two arguments with one name,
            // so the whole solve is stopped with an error.
            if (inputFromRecipe.Contains(item.Key))
            {
              throw new ArgumentException($"One of user inputs [{item.Key}] has the same name as recipe's input [{item.Key}], please use another name.");
            }
            // A null key becomes an argument with an empty-string name.
            var arg = new JobArgument(item.Key ?? "", item.Value);
            inputs.Add(arg);
          }
        }

        // generate the run
        var runPlan = new RunPlan(
          _project,
          _userRecipe,
          inputs);
        
        DA.SetData(0, runPlan);
      }
      catch (Exception ex)
      {
        var msg = ex.Message;
        // The inner message is appended so wrapped API errors show their detail in the runtime
        // error.
        if (ex.InnerException != null) { msg += ex.InnerException.Message; }
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, msg);
      }
    }
    protected override Bitmap Icon => _bitmapIcon;

    public override Guid ComponentGuid => new Guid("d10c5aa1-7fb7-441d-843b-65033648f2d8");
    void UpdateMessageWithRecipeInfo()
    {
      var tagText = _userRecipe.Tag;
      // A tag longer than 20 characters is cut to its first 8, e.g. a 24-character tag shows 8
      // characters; tags of 20 or fewer are shown whole.
      var tag = tagText.Length > 20 ? tagText.Substring(0, 8) : tagText;
      string msg = $"{_userRecipe.Name}\n" +
        $"{_userRecipe.Owner}\n" +
        tag;
      UpdateMessage(msg);
    }

    void UpdateMessage(string msg)
    {
      Message = msg;
      // Asks the canvas to redraw so the new message appears without waiting for another solve.
      OnDisplayExpired(true);
    }

    /// <summary>
    /// Walks every input except the user-inputs one, reads its value with a helper chosen by the
    /// recipe's UI type, skips empty optional values and turns the rest into a JobArgument or, for
    /// path types, a JobPathArgument.
    /// </summary>
    List<AnyOf<JobArgument, JobPathArgument>> CollectUserInputs(IGH_DataAccess DA)
    {
      var inputs = new List<AnyOf<JobArgument, JobPathArgument>>();
      var paramCount = Params.Input.Count;
      for (int paramIndex = 0; paramIndex < paramCount; paramIndex++)
      {
        var param = Params.Input[paramIndex];
        if (param.Name == ParamName_UserInputs) { continue; }

        // First throws when no recipe input has this parameter's name; SolveInstance catches that
        // and reports it, so parameter names must match recipe input names.
        var info = _userRecipe.InputArgumentInfos.First(e => e.Name.Equals(param.Name));

        // Collect the value from a single input param
        var objs = string.Empty;
        List<object> listObj = null;
        object obj = null;

        switch (info.UIInputType)
        {
          case UIInputType.File:
            // File, Path and Folder inputs are read as IGH_Goo and cast to object, so any
            // Grasshopper value type can reach validation.
            GetObjAndListObj_CastingType(info, paramIndex, ref listObj, ref obj, ref DA);
            break;
          case UIInputType.String:
            GetObjAndListObj_UsingSolveType<string>(info, paramIndex, ref listObj, ref obj, ref DA);
            break;
          case UIInputType.Integer:
            GetObjAndListObj_UsingSolveType<int>(info, paramIndex, ref listObj, ref obj, ref DA);
            break;
          case UIInputType.Number:
            GetObjAndListObj_UsingSolveType<double>(info, paramIndex, ref listObj, ref obj, ref DA);
            break;
          case UIInputType.Boolean:
            GetObjAndListObj_UsingSolveType<bool>(info, paramIndex, ref listObj, ref obj, ref DA);
            break;
          case UIInputType.Generic:
            GetObjAndListObj_DaAndStringType(info, paramIndex, ref listObj, ref obj, ref DA);
            break;
          case UIInputType.JSONObject:
            GetObjAndListObj_DaAndStringType(info, paramIndex, ref listObj, ref obj, ref DA);
            break;
          case UIInputType.Path:
          case UIInputType.Folder:
            GetObjAndListObj_CastingType(info, paramIndex, ref listObj, ref obj, ref DA);
            break;
          case UIInputType.Hidden:
            // Hidden inputs (filled in by the platform) collect nothing, so they fall into the null
            // check below and only fail when required.
            break;
          default:
            throw new ArgumentException($"{info.DagInput.GetType().Name} is not supported, please contact Pollination developer.");
        }

        // get the parameter as string
        if (listObj == null && obj == null)
        {
          if (info.Required)
          {
            throw new ArgumentNullException($"Input [{param.Name}] is an invalid value null");
          }
          continue;
        } 

        // Entries that are empty or whitespace-only are dropped from list inputs.
        var stringInputs = listObj?.Select(e => e.ToString())
          .Where(e => !string.IsNullOrEmpty(e?.Trim()));

        var isSingleInput = obj?.ToString()?.Trim();

        // validate path type
        bool isPath = info.IsPathType();
        // Path inputs are validated through ValidatePathInputs a second time here, after the read
        // helpers.
        if (isPath)
        {
          if (info.IsList)
          {
            stringInputs = info.ValidatePathInputs(stringInputs).ToList();
          }
          else
          {
            isSingleInput = info.ValidatePathInputs(new[] { isSingleInput })
          .FirstOrDefault();
          }
        }

        if (info.IsList)
        {
          // A list that is empty after filtering adds no argument.
          if (!stringInputs.Any()) { continue; }

          // Each item is wrapped in double quotes and joined, e.g. items a and b become ["a","b"]
          // once the brackets are added below.
          string listObjStr = string.Join(",", stringInputs.Select(e => "\"" + e + "\""));

          listObjStr = "[" + listObjStr + "]";
          objs = listObjStr;
        }
        else
        {
          if (string.IsNullOrEmpty(isSingleInput)) { continue; }
          objs = isSingleInput;
        }

        // create a new argument
        if (isPath)
        {
          // Path values are sent as a ProjectFolder whose path is the collected string.
          var jobPath = new JobPathArgument(
            info.DagInput.Name,
            new ProjectFolder(null, objs));
          inputs.Add(jobPath);
        }
        else
        {
          var jobArg = new JobArgument(info.DagInput.Name, objs);
          inputs.Add(jobArg);
        }
      }
      return inputs;
    }
    public override void CreateAttributes()
    {
      PointF? pivot = Attributes?.Pivot;
      var isStaticComponent = this._userRecipe == null;
      // Attributes are recreated whenever the recipe changes; the old pivot is reused so the
      // component keeps its place on the canvas.
      m_attributes = new PollinationRun_Attributes(this, isStaticComponent)
      {
        ButtonText = "Get a recipe",
        Pivot = pivot ?? PointF.Empty
      };

      (m_attributes as PollinationRun_Attributes).ButtonClicked += RespondToMouseDoubleClick;

    }

    protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
    {
      // Removing index 1 and then index 2 drops the original items 1 and 3, because the first
      // removal shifts later items up by one.
      menu.Items.RemoveAt(1);
      menu.Items.RemoveAt(2);
      Menu_AppendSeparator(menu);
      if (!_isStaticComponent)
      { 
        Menu_AppendItem(menu, "Browse recipes from Pollination Cloud",
          BrowseRecipeClick).Image = Resource.Pollination;
        
        var fromRecipe = new ToolStripMenuItem("Get a recipe by name");
        menu.Items.Add(fromRecipe);
        // Pressing Enter in this text box is handled by RecipeKeyDown.
        var txt = Menu_AppendTextItem(fromRecipe.DropDown, null, RecipeKeyDown, null, enabled: true);

        txt.ToolTipText = "Format:\nRecipeOwner/RecipeName/Version\n\nExample:\nladybug-tools/daylight-factor/0.0.1 \nor\nladybug-tools/daylight-factor/*";
        if (this._userRecipe != null)
        {
           // Prefilled in the same Owner/Name/Tag form that RecipeKeyDown parses.
           txt .Text = $"{_userRecipe.Owner}/{_userRecipe.Name}/{_userRecipe.Tag}";
        }
      }
      
      Menu_AppendItem(menu, "Check this recipe on Pollination Cloud",
        (s, e) =>
        {
          var uri = PollinationURL + "/recipes";
          System.Diagnostics.Process.Start($"{uri}/{_userRecipe?.Owner}/{_userRecipe?.Name}");
        },
        !string.IsNullOrEmpty(_userRecipe?.Owner))
        .Image = Resource.Pollination;

      Menu_AppendSeparator(menu);

      // Offered only when the current user's email ends with one specific domain, compared in
      // lower case.
      if (_currentUser?.Email?.ToLower().EndsWith("@ladybug.tools") == true)
      {
        Menu_AppendItem(menu, "Extract Python Static Recipe",
        ExtractPythonRecipeClick, _userRecipe != null)
          .ToolTipText = "Extract Ladybug Tools' Recipe to a Python component";
      }

      // Disabled until a recipe is loaded.
      Menu_AppendItem(menu, "Extract Static Recipe",
        ExtractCSharpRecipeClick, _userRecipe != null)
          .ToolTipText = "Extract a Pollination Recipe to a CSharp component";

      base.AppendAdditionalComponentMenuItems(menu);
    }

    private void ExtractCSharpRecipeClick(object sender, EventArgs e)
    {
      // Only the recipe's owner, compared by username, may convert it.
      if (_userRecipe.Owner != _currentUser.Username)
      {
        Eto.Forms.MessageBox.Show(
          "You are not this recipe's owner. You cannot convert it to static recipe.\n" +
          $"Please login with [{_userRecipe.Owner}] or contact the recipe owner!",
          Eto.Forms.MessageBoxType.Information);
        return;
      }

      var setupRuns = new SetupRuns();
      setupRuns._userRecipe = _userRecipe.Duplicate();
      setupRuns._isStaticComponent = true;
      setupRuns.Name = Name;
      setupRuns.NickName = Name;
      setupRuns.Description = Description;
      setupRuns.Message = Message;
      setupRuns.SetIconOverride(Icon);
      // One Grasshopper parameter is registered per recipe input argument, appended after the
      // copy's own inputs.
      foreach (var arg in setupRuns._userRecipe.InputArgumentInfos)
      {
        var param = Helper.CreateGHParam(arg);
        setupRuns.Params.RegisterInputParam(param);
      }
      setupRuns.CreateAttributes();
      var b = Attributes.Bounds;
      // The copy is placed below this one, e.g. bounds bottom 100 and height 40 give pivot Y = 100
      // + 40 + 20 = 160.
      var p = new PointF(Attributes.Pivot.X, b.Bottom + b.Height + 20);
      setupRuns.Attributes.Pivot = p;
      // Parameters are announced as changed before the copy is added to the document.
      setupRuns.Params.OnParametersChanged();

      OnPingDocument().AddObject(setupRuns, true);

    }

    private void ExtractPythonRecipeClick(object sender, EventArgs e)
    {
      if (_userRecipe == null)
      {
        Eto.Forms.MessageBox.Show("No recipe can be extracted!", Eto.Forms.MessageBoxType.Information);
        return;
      }
      // Python extraction accepts only recipes from one specific owner.
      if(_userRecipe.Owner != "ladybug-tools")
      {
        Eto.Forms.MessageBox.Show("Only a Ladybug Tools' recipe can be extracted to Python component!", Eto.Forms.MessageBoxType.Information);
        return;
      }

      var pythonRecipeGen = new PythonRecipeGen(this, _userRecipe, Icon); 
      pythonRecipeGen.ExtractRecipe();
    }

    private void BrowseRecipeClick(object sender, EventArgs e)
    {
      RespondToMouseDoubleClick();
    }

    private void RecipeKeyDown(GH_MenuTextBox sender, KeyEventArgs e)
    {
      // Only the Enter key acts; other keys just edit the text.
      if (e.KeyCode != Keys.Return)
        return;

      if(PollinationSDK.Helper.CurrentUser == null)
      {
        // When nobody is logged in, a login is started and the solution re-run, and the typed text
        // is not used.
        CheckIfLoggedIn(()=> ExpireSolution(true));
        return;
      };

      var valText = sender.Text.Trim();
      if (string.IsNullOrEmpty(valText))
      {
        return;
      }

      var texts = valText.Split(new char[] { '/', '=' }).Select(
        (@if) => { return @if.Trim(); }).SkipWhile(
        (@in) => { return string.IsNullOrEmpty(@in); }).ToList();
      // Anything other than exactly owner, name and tag is ignored silently.
      if (texts.Count() != 3) { return; }

      // set to default
      _project = _project ?? PollinationSDK.Helper.GetAProject(PollinationSDK.Helper.CurrentUser.Username, "demo");

      string owner = texts[0];

      string recipeName = texts[1];

      string tag = texts[2];

      GetRecipe(owner, recipeName, tag);
    }

    void GetRecipe(string owner, string name, string tag = null)
    {
      var api = new RecipesApi();
      try
      {
        // An empty tag, "*" or "latest" is replaced by the recipe's latest tag before fetching the
        // manifest.
        if (string.IsNullOrEmpty(tag) || tag.Equals("*") || tag.Equals("latest"))
        {
          tag =  api.GetRecipe(owner, name).LatestTag;
        }
        var recipe = api.GetRecipeByTag(owner, name, tag).Manifest;

        if (recipe.Metadata.Deprecated)
        {
          // Deprecated versions are raised as an ApiException so the catch below reports them like
          // any API failure.
          throw new ApiException(500, $"This version [{tag}] is deprecated, please use a newer version");
        }

        if (recipe != null)
        {
          var recipeInfo = new RecipeInfo(recipe, owner, "grasshopper");
          // clear the existing params
          RemoveAllInputParams();

          // generate and set user inputs for all the recipes
          GenRecipeComponent(recipeInfo);
        }
      }
      catch (ApiException ex)
      {
        // The error is shown in a dialog and then rethrown as an ArgumentException, so callers
        // still see that loading failed.
        Eto.Forms.MessageBox.Show(ex.Message, "Pollination", Eto.Forms.MessageBoxType.Error);
        throw new ArgumentException(ex.Message);
      }
    }

    void UpdateIcon(string iconURL)
    {
      if(string.IsNullOrEmpty(iconURL))
      {
        return;
      }

      using (System.Net.WebClient client = new System.Net.WebClient())
      {
        // A random file name prefix keeps repeated downloads of icons with the same name from
        // colliding in the temp folder.
        var p = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName()+ System.IO.Path.GetFileName(iconURL));

        client.DownloadFile(iconURL, p);

        var img = new Bitmap(p);

        if (img == null) return;

        // The image is scaled to 24 by 24 pixels for the component icon.
        var compressedImg = new Bitmap(img, 24, 24);

        this._bitmapIcon = compressedImg;
        this.SetIconOverride(compressedImg);
      }
    }

    void GenRecipeComponent(RecipeInfo recipeInfo)
    {
      // Stored first because later steps, such as CreateAttributes and the solve started by
      // ExpireSolution, read the recipe.
      _userRecipe = recipeInfo;
      
      Description = recipeInfo.Description;

      // register inputs
      foreach (var inputInfo in recipeInfo.InputArgumentInfos)
      {
        var param = Helper.CreateGHParam(inputInfo);
        // Registering at the input's index in the recipe list keeps parameters in recipe order,
        // ahead of the user-inputs parameter.
        var index = recipeInfo.InputArgumentInfos.IndexOf(inputInfo);
        this.Params.RegisterInputParam(param, index);
      }

      UpdateIcon(recipeInfo.IconUrl);
      // Attributes are rebuilt for the loaded recipe, then OnParametersChanged and ExpireSolution
      // refresh the layout and run a new solve.
      CreateAttributes();

      Params.OnParametersChanged();
      ExpireSolution(true);
    }

    void RemoveAllInputParams()
    {
      // Each pass removes the current first input; because recipe inputs sit before the
      // user-inputs one, they are removed in turn until the user-inputs parameter reaches the
      // front, and the remaining passes then skip it.
      var paramCount = Params.Input.Count;
      for (int i = 0; i < paramCount; i++)
      {
        var param = Params.Input.FirstOrDefault();
        if (param == null) continue;
        if (param.Name == ParamName_UserInputs) { continue; }
        Params.UnregisterInputParameter(param);
      }
    }

    /// <summary>
    /// Returning false from these members keeps users from changing inputs by zooming into the
    /// component.
    /// </summary>
    public bool CanInsertParameter(GH_ParameterSide side, int index) => false;

    public bool CanRemoveParameter(GH_ParameterSide side, int index) => false;

    public IGH_Param CreateParameter(GH_ParameterSide side, int index) => null;

    public bool DestroyParameter(GH_ParameterSide side, int index) => false;

    public void VariableParameterMaintenance()
    {
    }

    public void RespondToMouseDoubleClick()
    {
      // Static components keep the recipe they were created with.
      if (_isStaticComponent)
        return;

      // make sure the user is logged in
      if(_currentUser == null)
      {
        // After login the solution is expired so the greeting updates; the dialog is not opened in
        // this call.
        CheckIfLoggedIn(() => ExpireSolution(true));
        return;
      }

      try
      {
        // show a dialogue to get the recipe name and version
        var dialog = new RecipeDialog(_project ?? PollinationSDK.Helper.GetAProject(PollinationSDK.Helper.CurrentUser.Username, "demo"));
        var window = RhinoEtoApp.MainWindow;
        var args = dialog.ShowModal(window);

        // Item1 is the project picked in the dialog and Item2 the recipe; when Item2 is null, the
        // project and recipe stay as they were.
        var recipeData = args.Item2;
        if (recipeData != null)
        {
          _project = args.Item1;
          GetRecipe(recipeData.Owner, recipeData.Name, recipeData.Tag);
        }
      }
      catch (Exception generalException)
      {
        // The error is shown on the component, with an authentication check on the message, and
        // then rethrown.
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Helper.CheckExceptionIfAuthenticationIssue(generalException));
        throw generalException;
      }
    }
    internal void LoadRecipeFromLocalFile(object sender, EventArgs e)
    {

    }
    public override bool Write(GH_IWriter writer)
    {
      // Saved under fixed keys that Read looks up with ItemExists, so older files without a key
      // still load.
      writer.SetBoolean("_isStaticComponent", _isStaticComponent);
      if (_userRecipe != null)
      {
        // The recipe is stored as JSON plus its owner, which Read uses to rebuild the RecipeInfo.
        writer.SetString("RecipeJsonString", _userRecipe.RecipeJsonString);
        writer.SetString("Owner", _userRecipe.Owner);
      }
      if (_project!= null)
      {
        writer.SetString("_project", _project.ToJson());
      }
      if (_bitmapIcon != null)
      {
        writer.SetDrawingBitmap("_bitmapIcon", _bitmapIcon);
      }
      return base.Write(writer);
    }

    public override bool Read(GH_IReader reader)
    {
      if(reader.ItemExists("_isStaticComponent"))
      {
        _isStaticComponent = reader.GetBoolean("_isStaticComponent");
      }

      if (reader.ItemExists("RecipeJsonString"))
      {
        var recipeJsonString = reader.GetString("RecipeJsonString");
        var owner = reader.GetString("Owner");
        // RecipeInfo is recreated with the same "grasshopper" argument that GetRecipe uses.
        var recipe = PollinationSDK.RecipeInterface.FromJson(recipeJsonString);
        _userRecipe = new RecipeInfo(recipe, owner, "grasshopper");
      }
      if(reader.ItemExists("_project"))
      {
        var project = PollinationSDK.Project.FromJson(reader.GetString("_project"));
        _project = project;
      }
      if(reader.ItemExists("_bitmapIcon"))
      {
        _bitmapIcon = reader.GetDrawingBitmap("_bitmapIcon");
      }

      // create attributes after a component is read
      CreateAttributes();
      // Attributes are rebuilt before base.Read so they match the restored recipe state.
      return base.Read(reader);
    }

    /// <summary>
    /// Reads one typed value or a list of typed values and passes each through CheckAndValidate;
    /// the caller then turns them into strings.
    /// </summary>
    private static void GetObjAndListObj_UsingSolveType<T>(InputArgumentInfo inputInfo, int paramIndex, ref List<object> listObj, ref object obj, ref IGH_DataAccess DA)
    {
      if (inputInfo.IsList)
      {
        var listOfType = new List<T>();
        DA.GetDataList<T>(paramIndex, listOfType);
        var items = listOfType.Select(value => inputInfo.CheckAndValidate(value, RhinoHandlerChecker.Instance));
        // OfType<object> drops null results, so null values never reach the caller's list.
        listObj = items.OfType<object>().ToList();
      }
      else
      {
        T value = default(T);
        DA.GetData<T>(paramIndex, ref value);
        obj = inputInfo.CheckAndValidate(value, RhinoHandlerChecker.Instance);
      }
    }

    private static void GetObjAndListObj_CastingType(InputArgumentInfo inputInfo, int paramIndex, ref List<object> listObj, ref object obj, ref IGH_DataAccess DA)
    {
      if (inputInfo.IsList)
      {
        var listOfType = new List<IGH_Goo>();
        DA.GetDataList<IGH_Goo>(paramIndex, listOfType);
        // Optional path items that cast to null return null and are then dropped by OfType, so
        // they do not fail validation.
        var items = listOfType.Select(val =>
        {
          object value = null;
          val?.CastTo<object>(out value);
          if (value == null && inputInfo.IsPathType() && !inputInfo.Required)
            return null;
          return inputInfo.CheckAndValidate(value, RhinoHandlerChecker.Instance);
        });
        listObj = items.OfType<object>().ToList();
      }
      else
      {
        IGH_Goo value = null;
        DA.GetData<IGH_Goo>(paramIndex, ref value);
        object v = null;
        value?.CastTo(out v);
        // An empty optional path leaves obj null, which the caller treats as a skipped optional
        // input.
        if (v == null && inputInfo.IsPathType() && !inputInfo.Required)
        {
          obj = null;
        }
        else
        {
          obj = inputInfo.CheckAndValidate(v, RhinoHandlerChecker.Instance);
        }
      }
    }

    /// <summary>
    /// Reads values as object wrappers; GH_String contents are checked against the input spec and
    /// path rules, while other values are validated and converted with ToString.
    /// </summary>
    private static void GetObjAndListObj_DaAndStringType(InputArgumentInfo foundInputInfo, int paramIndex, ref List<object> listObj, ref object obj, ref IGH_DataAccess DA)
    {
      if (foundInputInfo.IsList)
      {
        var listOfType = new List<GH_ObjectWrapper>();
        DA.GetDataList<GH_ObjectWrapper>(paramIndex, listOfType);
        var items = listOfType.Select(val =>
        {
          // The wrapped value can be a GH_String or a plain object depending on what Grasshopper
          // supplies.
          object value = val.Value;
          // in rhino 6 user strings are of type gh_string whereas
          // in rhino 7 it will be type string
          if (value is GH_String gh_string)
          {
            foundInputInfo.DagInput.ValidateWithSpec(gh_string.Value);
            return foundInputInfo.ValidatePathInputs(new[] { gh_string.Value }).FirstOrDefault();
          }
          else
            return foundInputInfo.CheckAndValidate(value, RhinoHandlerChecker.Instance).ToString(); ;
        });
        listObj = items.OfType<object>().ToList();
      }
      else
      {
        GH_ObjectWrapper value = null;
        DA.GetData(paramIndex, ref value);
        // A missing wrapper leaves obj null and returns before any validation.
        if (value == null) { obj = null; return; }
        object v = null;
        // A missing wrapper leaves obj null, so the caller's required check decides what happens.
        v = value.Value;
        string val = string.Empty;
        if (v is GH_String gh_string) 
        {
          foundInputInfo.DagInput.ValidateWithSpec(gh_string.Value);
          val = foundInputInfo.ValidatePathInputs(new[] { gh_string.Value }).FirstOrDefault();
        }
        else
          val = foundInputInfo.CheckAndValidate(v, RhinoHandlerChecker.Instance).ToString();
          
        // The result is always a string, or null when path validation returns no entry.
        obj = val;
      }
    }
  }
}
