/*
 * Loads a triangle mesh from an OBJ text resource embedded in the assembly and shows it as a 3D
 * aircraft whose orientation callers set through three rotation angles. On the first Loaded event,
 * parseObj reads the resource stream. It collects vertex positions, splits each face into
 * triangles and hands them to one MaterialMeshBuilder per material name. Each builder copies the
 * vertices it uses into its own list and averages face normals over them. createMesh then turns
 * each builder into a frozen mesh, which createMaterial colours by name. The public setters only
 * change rotation angles and do not depend on the model having loaded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Resources;

namespace R3X_1_0_0.component
{
    public partial class AircraftViewport : UserControl
    {
        #region "Variables"
        /// <summary>
        /// Set after the first successful load so that later Loaded events, which WPF raises again
        /// whenever the control re-enters the visual tree, do not parse the model a second time.
        /// </summary>
        private bool modelLoaded;
        #endregion

        public AircraftViewport()
        {
            InitializeComponent();
            Loaded += aircraftViewportLoaded;
        }

        #region "Public"
        /// <summary>
        /// Values are passed through unchanged, with no normalization or clamping.
        /// </summary>
        public void setAttitude(double roll, double pitch, double yaw)
        {
            rollRotation.Angle = roll;
            pitchRotation.Angle = pitch;
            yawRotation.Angle = yaw;
        }

        public void setRoll(double angle)
        {
            rollRotation.Angle = angle;
        }

        public void setPitch(double angle)
        {
            pitchRotation.Angle = angle;
        }

        public void setYaw(double angle)
        {
            yawRotation.Angle = angle;
        }

        public void resetAttitude()
        {
            setAttitude(0, 0, 0);
        }
        #endregion

        #region "Private"
        private void aircraftViewportLoaded(object sender, RoutedEventArgs e)
        {
            if (modelLoaded)
                return;

            // The pack URI is built from this assembly's own name, so the resource resolves from
            // the control's assembly even when another application hosts it.
            string assemblyName = typeof(AircraftViewport).Assembly.GetName().Name;
            Uri objectUri = new Uri(
                "pack://application:,,,/" + assemblyName + ";component/res/r3x_aircraft_highpoly.obj",
                UriKind.Absolute);
            StreamResourceInfo objectResource = Application.GetResourceStream(objectUri);

            if (objectResource == null)
                throw new InvalidOperationException(
                    "Aircraft model resource was not found: " + objectUri);

            using (StreamReader objectReader = new StreamReader(objectResource.Stream))
            {
                // The parsed group replaces any existing content of the model root. The reader and
                // the resource stream are disposed as soon as parsing ends.
                aircraftRoot.Content = parseObj(objectReader);
            }

            modelLoaded = true;
        }

        /// <summary>
        /// Reads only 'v' positions, 'usemtl' switches and 'f' faces. Normals, texture coordinates
        /// and every other statement are ignored.
        /// </summary>
        private Model3DGroup parseObj(TextReader reader)
        {
            List<Point3D> positions = new List<Point3D>();
            Dictionary<string, MaterialMeshBuilder> builders =
                new Dictionary<string, MaterialMeshBuilder>(StringComparer.OrdinalIgnoreCase);
            // Faces that come before any usemtl line go to a material named Body, which
            // createMaterial renders with the default light colour.
            string material = "Body";
            string line;

            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();

                // Blank and comment lines are skipped before splitting, which guarantees that
                // tokens[0] exists below.
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                    continue;

                string[] tokens = line.Split(
                    new char[] { ' ' },
                    StringSplitOptions.RemoveEmptyEntries);

                // Only the first three coordinates are used, so an optional w component is
                // ignored.
                if (tokens[0] == "v" && tokens.Length >= 4)
                {
                    positions.Add(new Point3D(
                        parseDouble(tokens[1]),
                        parseDouble(tokens[2]),
                        parseDouble(tokens[3])));
                }
                else if (tokens[0] == "usemtl" && tokens.Length >= 2)
                {
                    material = tokens[1];
                }
                else if (tokens[0] == "f" && tokens.Length >= 4)
                {
                    MaterialMeshBuilder builder = getBuilder(builders, material);
                    int index0 = parseIndex(tokens[1], positions.Count);
                    int index1 = parseIndex(tokens[2], positions.Count);

                    // Faces with more than three corners are split as a fan around the first
                    // corner. For example, 'f 1 2 3 4' gives the triangles (0,1,2) and (0,2,3) in
                    // zero-based indices. Corner order is kept, so winding follows the file.
                    for (int i = 3; i < tokens.Length; i++)
                    {
                        int index2 = parseIndex(tokens[i], positions.Count);
                        builder.addTriangle(index0, index1, index2, positions);
                        index1 = index2;
                    }
                }
            }

            Model3DGroup model = new Model3DGroup();

            // One GeometryModel3D is produced per material, in the dictionary's enumeration order.
            foreach (KeyValuePair<string, MaterialMeshBuilder> entry in builders)
            {
                MeshGeometry3D mesh = entry.Value.createMesh();
                GeometryModel3D geometryModel = new GeometryModel3D();
                geometryModel.Geometry = mesh;
                geometryModel.Material = createMaterial(entry.Key);
                // Using the same material on the back keeps triangles visible whichever way their
                // winding faces the camera.
                geometryModel.BackMaterial = geometryModel.Material;
                model.Children.Add(geometryModel);
            }

            // Freezing makes the group and its children unmodifiable, so no later code can alter
            // the loaded geometry in place.
            model.Freeze();
            return model;
        }

        /// <summary>
        /// The dictionary matches material names case-insensitively, so 'Orange' and 'orange' share
        /// one builder.
        /// </summary>
        private MaterialMeshBuilder getBuilder(Dictionary<string, MaterialMeshBuilder> builders, string material)
        {
            MaterialMeshBuilder builder;

            if (!builders.TryGetValue(material, out builder))
            {
                builder = new MaterialMeshBuilder();
                builders.Add(material, builder);
            }

            return builder;
        }

        /// <summary>
        /// Canopy, Orange and Dark each get their own diffuse and specular colours. Any other name,
        /// including the Body default, falls through to the light body colour. Each MaterialGroup
        /// is frozen before it is returned.
        /// </summary>
        private Material createMaterial(string name)
        {
            MaterialGroup material = new MaterialGroup();

            if (string.Equals(name, "Canopy", StringComparison.OrdinalIgnoreCase))
            {
                material.Children.Add(new DiffuseMaterial(new SolidColorBrush(Color.FromRgb(12, 42, 62))));
                material.Children.Add(new SpecularMaterial(new SolidColorBrush(Color.FromRgb(90, 220, 255)), 140));
            }
            else if (string.Equals(name, "Orange", StringComparison.OrdinalIgnoreCase))
            {
                material.Children.Add(new DiffuseMaterial(new SolidColorBrush(Color.FromRgb(255, 105, 0))));
                material.Children.Add(new SpecularMaterial(new SolidColorBrush(Color.FromRgb(255, 190, 90)), 110));
            }
            else if (string.Equals(name, "Dark", StringComparison.OrdinalIgnoreCase))
            {
                material.Children.Add(new DiffuseMaterial(new SolidColorBrush(Color.FromRgb(10, 18, 26))));
                material.Children.Add(new SpecularMaterial(new SolidColorBrush(Color.FromRgb(75, 170, 215)), 110));
            }
            else
            {
                material.Children.Add(new DiffuseMaterial(new SolidColorBrush(Color.FromRgb(190, 216, 226))));
                material.Children.Add(new SpecularMaterial(new SolidColorBrush(Color.FromRgb(225, 248, 255)), 100));
            }

            material.Freeze();
            return material;
        }

        /// <summary>
        /// Converts an OBJ vertex reference to a zero-based index into the positions read so far.
        /// Only the part before the first slash counts, so '3/7/2' gives 2. Negative references
        /// count back from the end: with 10 positions, -1 gives 9, the newest vertex.
        /// </summary>
        private int parseIndex(string value, int count)
        {
            int index = int.Parse(value.Split('/')[0], CultureInfo.InvariantCulture);

            if (index < 0)
                return count + index;

            return index - 1;
        }

        private double parseDouble(string value)
        {
            return double.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Collects the triangles of a single material with their own compact vertex list. A vertex
        /// shared by two materials is therefore copied into each builder, and its normal is
        /// smoothed only across faces of the same material.
        /// </summary>
        private sealed class MaterialMeshBuilder
        {
            /// <summary>
            /// Maps a zero-based index in the file's position list to the index of its copy in this
            /// builder's lists.
            /// </summary>
            private readonly Dictionary<int, int> indexMap = new Dictionary<int, int>();
            private readonly List<Point3D> positions = new List<Point3D>();
            /// <summary>
            /// Runs parallel to positions; each entry sums the face normals of every triangle that
            /// touches that vertex.
            /// </summary>
            private readonly List<Vector3D> accumulatedNormals = new List<Vector3D>();
            private readonly List<int> triangleIndices = new List<int>();

            public void addTriangle(int sourceIndex0, int sourceIndex1, int sourceIndex2, IList<Point3D> sourcePositions)
            {
                int index0 = getLocalIndex(sourceIndex0, sourcePositions);
                int index1 = getLocalIndex(sourceIndex1, sourcePositions);
                int index2 = getLocalIndex(sourceIndex2, sourcePositions);

                Point3D point0 = positions[index0];
                Point3D point1 = positions[index1];
                Point3D point2 = positions[index2];
                // The cross product of the two edges from point0 is perpendicular to the triangle
                // and points according to the corner order.
                Vector3D normal = Vector3D.CrossProduct(point1 - point0, point2 - point0);

                // Normalizing gives each face equal weight in the vertex sums regardless of its
                // area. Near-degenerate triangles skip normalization and add only their tiny
                // vector.
                if (normal.LengthSquared > 0.0000001)
                    normal.Normalize();

                accumulatedNormals[index0] += normal;
                accumulatedNormals[index1] += normal;
                accumulatedNormals[index2] += normal;

                triangleIndices.Add(index0);
                triangleIndices.Add(index1);
                triangleIndices.Add(index2);
            }

            /// <summary>
            /// Normalizes each summed normal into a smooth per-vertex direction; a vertex whose sum
            /// is near zero keeps that short vector. Positions and normals are added in the same
            /// order, so index i in one list matches index i in the other.
            /// </summary>
            public MeshGeometry3D createMesh()
            {
                MeshGeometry3D mesh = new MeshGeometry3D();

                for (int i = 0; i < positions.Count; i++)
                {
                    Vector3D normal = accumulatedNormals[i];

                    if (normal.LengthSquared > 0.0000001)
                        normal.Normalize();

                    mesh.Positions.Add(positions[i]);
                    mesh.Normals.Add(normal);
                }

                foreach (int index in triangleIndices)
                {
                    mesh.TriangleIndices.Add(index);
                }

                mesh.Freeze();
                return mesh;
            }

            /// <summary>
            /// The first time a source vertex is seen, it is appended together with a zero normal
            /// sum. This keeps the lists the same length and assigns local indices in order of
            /// first use.
            /// </summary>
            private int getLocalIndex(int sourceIndex, IList<Point3D> sourcePositions)
            {
                int localIndex;

                if (!indexMap.TryGetValue(sourceIndex, out localIndex))
                {
                    localIndex = positions.Count;
                    indexMap.Add(sourceIndex, localIndex);
                    positions.Add(sourcePositions[sourceIndex]);
                    accumulatedNormals.Add(new Vector3D());
                }

                return localIndex;
            }
        }
        #endregion
    }
}
