// Stand-in for the Revit API (the database side): a plain in-memory document with elements,
// parameter bindings and parameter values, holding only what the add-in calls. It is not Revit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public class ControlledApplication
    {
        public ControlledApplication(string versionNumber) { VersionNumber = versionNumber; }
        public string VersionNumber { get; }
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;
    }

    public class Application
    {
        public string SharedParametersFilename { get; set; }
        public Creation.Application Create { get; } = new Creation.Application();

        /// <summary>The definitions are kept in memory; the file only has to exist.</summary>
        public DefinitionFile OpenSharedParameterFile() => File.Exists(SharedParametersFilename) ? new DefinitionFile() : null;
    }
}

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        public CategorySet NewCategorySet() => new CategorySet();
        public InstanceBinding NewInstanceBinding(CategorySet categories) => new InstanceBinding(categories);
    }

    public class Document
    {
        readonly DB.Document document;
        internal Document(DB.Document document) { this.document = document; }

        /// <summary>An unplaced room: no location and no level.</summary>
        public Room NewRoom(Phase phase) => new Room(document, null);
        /// <summary>Host call: a room placed on the level.</summary>
        public Room NewRoom(Level level) => new Room(document, level);
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class DocumentClosedEventArgs : EventArgs { }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : Element
    {
        static readonly InternalDefinition NameDefinition = new InternalDefinition("Name", SpecTypeId.String.Text, BuiltInParameter.ROOM_NAME, ElementId.InvalidElementId);

        internal Room(Document document, Level level) : base(document, BuiltInCategory.OST_Rooms)
        {
            // In this stub Number has no setter, unlike Revit's Room.Number. It is the count of
            // rooms in the document, this one included.
            Number = new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Rooms).Count().ToString();
            LevelId = level?.Id ?? ElementId.InvalidElementId;
            Location = level == null ? null : new Location();
            Name = "Room";
        }

        public string Number { get; }
        public Location Location { get; }
        public ElementId LevelId { get; }

        /// <summary>Reads as the name, a space and the number; setting it sets only the name.</summary>
        public override string Name
        {
            get => get_Parameter(BuiltInParameter.ROOM_NAME).AsString() + " " + Number;
            set => get_Parameter(BuiltInParameter.ROOM_NAME).Set(value);
        }

        /// <summary>
        /// Only the name parameter exists on a room here, and any other built-in parameter gives
        /// null. Revit rooms carry many more.
        /// </summary>
        public override Parameter get_Parameter(BuiltInParameter parameter) => parameter == BuiltInParameter.ROOM_NAME ? new Parameter(this, NameDefinition) : null;
    }
}

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory { OST_Rooms, OST_ProjectInformation }
    public enum BuiltInParameter { INVALID, ROOM_NAME, VIEW_PHASE }
    public enum ExternalFileReferenceType { RevitLink }
    public enum LinkedFileStatus { Loaded, Unloaded }
    public enum RevitAPIEventStatus { Succeeded }
    public enum TransactionStatus { Uninitialized, Started, Committed, RolledBack }

    public class ElementId
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1);
        public ElementId(long value) { Value = value; }
        public long Value { get; }
        public override bool Equals(object obj) => obj is ElementId other && other.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
        public static bool operator ==(ElementId a, ElementId b) => Equals(a, b);
        public static bool operator !=(ElementId a, ElementId b) => !Equals(a, b);
    }

    public class ForgeTypeId
    {
        public ForgeTypeId(string typeId) { TypeId = typeId; }
        public string TypeId { get; }
        public override bool Equals(object obj) => obj is ForgeTypeId other && other.TypeId == TypeId;
        public override int GetHashCode() => TypeId.GetHashCode();
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => Equals(a, b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !Equals(a, b);
    }

    public static class SpecTypeId
    {
        public static class String { public static ForgeTypeId Text { get; } = new ForgeTypeId("spec:text"); }
        public static class Boolean { public static ForgeTypeId YesNo { get; } = new ForgeTypeId("spec:yes-no"); }
        internal static ForgeTypeId ElementId { get; } = new ForgeTypeId("spec:element-id");
    }

    public static class GroupTypeId
    {
        public static ForgeTypeId IdentityData { get; } = new ForgeTypeId("group:identity-data");
        public static ForgeTypeId Constraints { get; } = new ForgeTypeId("group:constraints");
    }

    public class Rectangle
    {
        public Rectangle() { }
        public Rectangle(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public int Left { get; }
        public int Top { get; }
        public int Right { get; }
        public int Bottom { get; }
    }

    public class Document
    {
        readonly List<Element> elements = new List<Element>();
        long lastId;

        public Document(string title, bool isLinked = false)
        {
            Title = title;
            IsLinked = isLinked;
            Create = new Creation.Document(this);
            ParameterBindings = new BindingMap(this);
            ProjectInformation = new ProjectInfo(this);
        }

        public string Title { get; }
        public bool IsLinked { get; }
        /// <summary>
        /// This is always false in this stub, whereas Revit reports whether the document is a
        /// family document.
        /// </summary>
        public bool IsFamilyDocument => false;
        /// <summary>
        /// Each document gets its own Application here, so a shared parameter file set through one
        /// document is not seen by another. In Revit that setting belongs to the single running
        /// application.
        /// </summary>
        public ApplicationServices.Application Application { get; } = new ApplicationServices.Application();
        public Creation.Document Create { get; }
        public Settings Settings { get; } = new Settings();
        public BindingMap ParameterBindings { get; }
        public ProjectInfo ProjectInformation { get; }

        public Element GetElement(ElementId id) => elements.FirstOrDefault(element => element.Id == id);
        public Element GetElement(string uniqueId) => elements.FirstOrDefault(element => element.UniqueId == uniqueId);

        internal IEnumerable<Element> Elements => elements;

        internal ElementId Add(Element element)
        {
            elements.Add(element);
            return new ElementId(++lastId);
        }

        /// <summary>An unbound definition takes its shared parameter element and its values with it.</summary>
        internal void Forget(Definition definition)
        {
            elements.RemoveAll(element => element is SharedParameterElement shared && shared.Definition == definition);
            elements.ForEach(element => element.values.Remove(definition));
        }
    }

    public class Settings
    {
        public Categories Categories { get; } = new Categories();
    }

    public class Categories
    {
        readonly Dictionary<BuiltInCategory, Category> categories = new Dictionary<BuiltInCategory, Category>();

        public Category get_Item(BuiltInCategory category)
        {
            if (!categories.TryGetValue(category, out var found))
            {
                categories[category] = found = new Category();
            }
            return found;
        }
    }

    public class Category { }

    public class CategorySet : IEnumerable
    {
        readonly List<Category> categories = new List<Category>();

        public bool Insert(Category category)
        {
            if (Contains(category)) return false;
            categories.Add(category);
            return true;
        }

        public bool Contains(Category category) => categories.Contains(category);
        public IEnumerator GetEnumerator() => categories.GetEnumerator();
    }

    public class ElementSet { }

    public class Location { }

    public class Element
    {
        /// <summary>Parameter values, by definition.</summary>
        internal readonly Dictionary<Definition, object> values = new Dictionary<Definition, object>();

        protected Element(Document document, BuiltInCategory? category = null)
        {
            Document = document;
            Category = category == null ? null : document.Settings.Categories.get_Item(category.Value);
            Id = document.Add(this);
            UniqueId = Guid.NewGuid() + "-" + Id.Value.ToString("x8");
        }

        public Document Document { get; }
        public ElementId Id { get; }
        public string UniqueId { get; }
        public Category Category { get; }
        public virtual string Name { get; set; }

        public virtual ElementId GetTypeId() => ElementId.InvalidElementId;

        public Parameter get_Parameter(Guid guid)
        {
            var shared = Document.Elements.OfType<SharedParameterElement>().FirstOrDefault(element => element.GuidValue == guid);
            return shared == null ? null : get_Parameter(shared.Definition);
        }

        /// <summary>Every binding whose categories hold the element's category gives it a parameter.</summary>
        public Parameter get_Parameter(Definition definition) =>
            Document.ParameterBindings.Binds(definition, Category) ? new Parameter(this, definition) : null;

        /// <summary>
        /// A plain element has no built-in parameters in this stub, while Revit gives levels and
        /// project information many.
        /// </summary>
        public virtual Parameter get_Parameter(BuiltInParameter parameter) => null;
    }

    public class ProjectInfo : Element
    {
        internal ProjectInfo(Document document) : base(document, BuiltInCategory.OST_ProjectInformation) { }
    }

    public class Level : Element
    {
        public Level(Document document, string name) : base(document) { Name = name; }
    }

    public class Phase : Element
    {
        public Phase(Document document, string name) : base(document) { Name = name; }
    }

    public class View : Element
    {
        static readonly InternalDefinition PhaseDefinition = new InternalDefinition("Phase", SpecTypeId.ElementId, BuiltInParameter.VIEW_PHASE, ElementId.InvalidElementId);

        /// <summary>
        /// Revit views have no public constructor, so this is a host call. The view's phase is its
        /// only built-in parameter here.
        /// </summary>
        public View(Document document, Phase phase) : base(document) { values[PhaseDefinition] = phase.Id; }

        public override Parameter get_Parameter(BuiltInParameter parameter) => parameter == BuiltInParameter.VIEW_PHASE ? new Parameter(this, PhaseDefinition) : null;
    }

    public class SharedParameterElement : Element
    {
        internal SharedParameterElement(Document document, ExternalDefinition definition) : base(document)
        {
            GuidValue = definition.GUID;
            Definition = new InternalDefinition(definition.Name, definition.GetDataType(), BuiltInParameter.INVALID, Id);
        }

        public Guid GuidValue { get; }
        internal InternalDefinition Definition { get; }
    }

    public class Parameter
    {
        readonly Element element;

        internal Parameter(Element element, Definition definition)
        {
            this.element = element;
            Definition = definition;
        }

        public Definition Definition { get; }
        object Value => element.values.TryGetValue(Definition, out var value) ? value : null;
        public bool HasValue => Value != null;
        public string AsString() => Value as string;
        public ElementId AsElementId() => Value as ElementId ?? ElementId.InvalidElementId;
        public bool Set(string value) => Store(SpecTypeId.String.Text, value);
        public bool Set(int value) => Store(SpecTypeId.Boolean.YesNo, value);

        /// <summary>A value of another kind than the parameter's is refused; null clears it.</summary>
        bool Store(ForgeTypeId kind, object value)
        {
            // No open transaction is needed here, whereas Revit throws when a parameter is set
            // outside one. Set(int) is accepted only for yes/no parameters, where Revit also takes
            // integer ones.
            if (Definition.GetDataType() != kind) return false;
            if (value == null) element.values.Remove(Definition);
            else element.values[Definition] = value;
            return true;
        }
    }

    public abstract class Definition
    {
        readonly ForgeTypeId dataType;

        protected Definition(string name, ForgeTypeId dataType)
        {
            Name = name;
            this.dataType = dataType;
        }

        public string Name { get; }
        public ForgeTypeId GetDataType() => dataType;
    }

    public class InternalDefinition : Definition
    {
        internal InternalDefinition(string name, ForgeTypeId dataType, BuiltInParameter builtInParameter, ElementId id) : base(name, dataType)
        {
            BuiltInParameter = builtInParameter;
            Id = id;
        }

        public BuiltInParameter BuiltInParameter { get; }
        public ElementId Id { get; }
    }

    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(ExternalDefinitionCreationOptions options) : base(options.Name, options.Type) { GUID = options.GUID; }
        public Guid GUID { get; }
    }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ForgeTypeId type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }
        public ForgeTypeId Type { get; }
        public Guid GUID { get; set; } = Guid.NewGuid();
        public bool Visible { get; set; } = true;
        public bool UserModifiable { get; set; } = true;
    }

    public class DefinitionFile : IDisposable
    {
        public DefinitionGroups Groups { get; } = new DefinitionGroups();
        public void Dispose() { }
    }

    public class DefinitionGroups
    {
        /// <summary>
        /// The name is ignored and nothing is written to the file, while Revit adds the group to
        /// the shared parameter file.
        /// </summary>
        public DefinitionGroup Create(string name) => new DefinitionGroup();
    }

    public class DefinitionGroup
    {
        public Definitions Definitions { get; } = new Definitions();
    }

    public class Definitions
    {
        /// <summary>
        /// The definition is neither kept in the group nor written to the file, unlike Revit, and
        /// the Visible and UserModifiable options are dropped.
        /// </summary>
        public Definition Create(ExternalDefinitionCreationOptions options) => new ExternalDefinition(options);
    }

    public abstract class Binding { }

    public abstract class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet categories) { Categories = categories; }
        public CategorySet Categories { get; }
    }

    public class InstanceBinding : ElementBinding
    {
        public InstanceBinding(CategorySet categories) : base(categories) { }
    }

    public class BindingMap
    {
        readonly Document document;
        readonly List<KeyValuePair<Definition, Binding>> bindings = new List<KeyValuePair<Definition, Binding>>();

        internal BindingMap(Document document) { this.document = document; }

        public bool Insert(Definition definition, Binding binding) => Insert(definition, binding, GroupTypeId.IdentityData);

        /// <summary>
        /// An external definition is bound as a new internal one of the same name and data type,
        /// with a shared parameter element that holds its GUID. A name bound already is refused.
        /// </summary>
        public bool Insert(Definition definition, Binding binding, ForgeTypeId groupTypeId)
        {
            // groupTypeId is ignored here, whereas Revit shows the bound parameter under that
            // group.
            if (bindings.Any(bound => bound.Key.Name == definition.Name)) return false;
            if (definition is ExternalDefinition external)
            {
                definition = new SharedParameterElement(document, external).Definition;
            }
            bindings.Add(new KeyValuePair<Definition, Binding>(definition, binding));
            return true;
        }

        public bool Remove(Definition definition)
        {
            if (bindings.RemoveAll(bound => bound.Key == definition) == 0) return false;
            document.Forget(definition);
            return true;
        }

        public DefinitionBindingMapIterator ForwardIterator() => new DefinitionBindingMapIterator(bindings.ToArray());

        internal bool Binds(Definition definition, Category category) =>
            bindings.Any(bound => bound.Key == definition && bound.Value is ElementBinding binding && binding.Categories.Contains(category));
    }

    public class DefinitionBindingMapIterator
    {
        readonly KeyValuePair<Definition, Binding>[] bindings;
        int index = -1;

        internal DefinitionBindingMapIterator(KeyValuePair<Definition, Binding>[] bindings) { this.bindings = bindings; }

        public bool MoveNext() => ++index < bindings.Length;
        public Definition Key => bindings[index].Key;
        public object Current => bindings[index].Value;
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        readonly Document document;
        IEnumerable<Element> elements;

        public FilteredElementCollector(Document document)
        {
            this.document = document;
            elements = document.Elements;
        }

        public FilteredElementCollector OfClass(Type type)
        {
            elements = elements.Where(type.IsInstanceOfType);
            return this;
        }

        public FilteredElementCollector OfCategory(BuiltInCategory category)
        {
            var wanted = document.Settings.Categories.get_Item(category);
            elements = elements.Where(element => element.Category == wanted);
            return this;
        }

        /// <summary>
        /// A collector with no filter can still be enumerated here, whereas Revit throws when no
        /// filter has been applied.
        /// </summary>
        public IEnumerator<Element> GetEnumerator() => elements.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Reference
    {
        /// <summary>A reference to an element, or through a link instance to an element of its document.</summary>
        public Reference(Element element, Element linkedElement = null)
        {
            ElementId = element.Id;
            LinkedElementId = linkedElement?.Id ?? ElementId.InvalidElementId;
        }

        public ElementId ElementId { get; }
        public ElementId LinkedElementId { get; }
    }

    public class ExternalFileReference
    {
        readonly LinkedFileStatus status;
        internal ExternalFileReference(LinkedFileStatus status) { this.status = status; }
        public ExternalFileReferenceType ExternalFileReferenceType => ExternalFileReferenceType.RevitLink;
        public LinkedFileStatus GetLinkedFileStatus() => status;
    }

    public class RevitLinkType : Element
    {
        readonly ExternalFileReference reference;

        public RevitLinkType(Document document, Document linkDocument, LinkedFileStatus status) : base(document)
        {
            LinkDocument = linkDocument;
            reference = new ExternalFileReference(status);
        }

        internal Document LinkDocument { get; }
        public bool IsExternalFileReference() => true;
        public ExternalFileReference GetExternalFileReference() => reference;
    }

    public class RevitLinkInstance : Element
    {
        readonly RevitLinkType type;

        public RevitLinkInstance(Document document, RevitLinkType type) : base(document) { this.type = type; }

        public override ElementId GetTypeId() => type.Id;

        /// <summary>Null while the link is not loaded.</summary>
        public Document GetLinkDocument() =>
            type.GetExternalFileReference().GetLinkedFileStatus() == LinkedFileStatus.Loaded ? type.LinkDocument : null;
    }

    /// <summary>Records its state; it does not undo changes.</summary>
    public class Transaction : IDisposable
    {
        TransactionStatus status;

        public Transaction(Document document) { }

        /// <summary>
        /// The name is ignored and the current state is not checked, so Commit or RollBack works
        /// without Start, which Revit refuses.
        /// </summary>
        public TransactionStatus Start(string name) => status = TransactionStatus.Started;
        public TransactionStatus Commit() => status = TransactionStatus.Committed;
        public TransactionStatus RollBack() => status = TransactionStatus.RolledBack;
        public TransactionStatus GetStatus() => status;
        /// <summary>
        /// Disposing a started transaction does nothing here, while Revit rolls it back.
        /// </summary>
        public void Dispose() { }
    }
}
