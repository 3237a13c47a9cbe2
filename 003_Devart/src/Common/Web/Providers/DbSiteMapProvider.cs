/*
 * Builds the site map from a database table of nodes; after the first successful build, later
 * calls return the same root without reading again. BuildSiteMap reads every row under a lock,
 * makes one node per row, takes the single row with no parent as the root and queues the others
 * with their parent ids. It then adds the root and, in rounds, each queued node whose parent is
 * already in the map. Initialize must run first, since it keeps the connection string the read
 * uses, and subclasses supply the connection through CreateConnection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.Data;
using System.Data.Common;
using System.Web;

namespace Devart.Common.Web.Providers
{
    /// <summary>
    /// Site map provider that builds the site map from the table aspnet_SiteMap (Id, Title,
    /// Description, Url, Roles as a comma-separated list, Parent); the row without a parent is the root.
    /// </summary>
    public abstract class DbSiteMapProvider : StaticSiteMapProvider
    {
        /// <summary>
        /// Serializes builds so that concurrent first requests do not read the table twice.
        /// </summary>
        private readonly object sync = new object();
        private string connectionString;
        /// <summary>
        /// Null until a build has found the root row; once set, BuildSiteMap returns it at once.
        /// </summary>
        private SiteMapNode root;

        protected abstract DbConnection CreateConnection();

        public override void Initialize(string name, NameValueCollection config)
        {
            if (config == null)
                throw new ArgumentNullException("config");
            base.Initialize(name, config);
            connectionString = DbAspNetCompatibilityHelper.GetConnectionString(config);
        }

        public override SiteMapNode BuildSiteMap()
        {
            lock (sync)
            {
                if (root != null)
                    return root;
                Dictionary<int, SiteMapNode> nodes = new Dictionary<int, SiteMapNode>();
                // Each child node paired with its parent's id, held until that parent is in the
                // map.
                List<KeyValuePair<SiteMapNode, int>> children = new List<KeyValuePair<SiteMapNode, int>>();
                using (DbConnection connection = DbAspNetCompatibilityHelper.OpenConnection(CreateConnection(), connectionString))
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT Id, Title, Description, Url, Roles, Parent FROM aspnet_SiteMap ORDER BY Id";
                    using (IDataReader reader = command.ExecuteReader())
                        while (reader.Read())
                        {
                            // Convert accepts any numeric column type for Id, e.g. a decimal 7
                            // becomes 7.
                            int id = Convert.ToInt32(reader.GetValue(0));
                            string roles = reader.IsDBNull(4) ? null : reader.GetString(4);
                            // The node key is the id as text; roles split on commas with empty
                            // entries dropped, so "admin,,editor" gives two roles, and a null
                            // column gives no role list.
                            SiteMapNode node = new SiteMapNode(this, id.ToString(), reader.IsDBNull(3) ? null : reader.GetString(3),
                                reader.IsDBNull(1) ? null : reader.GetString(1), reader.IsDBNull(2) ? null : reader.GetString(2),
                                roles == null ? null : roles.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), null, null, null);
                            nodes.Add(id, node);
                            // A null Parent marks the root; a second such row is an error.
                            if (reader.IsDBNull(5))
                            {
                                if (root != null)
                                    throw new ProviderException("The site map has more than one root node.");
                                root = node;
                            }
                            else
                                children.Add(new KeyValuePair<SiteMapNode, int>(node, Convert.ToInt32(reader.GetValue(5))));
                        }
                }
                if (root == null)
                    throw new ProviderException("The site map has no root node.");
                // Empties the provider's node collections before the new tree is added.
                Clear();
                AddNode(root, null);
                // Parents are added before their children, whatever order the ids have.
                while (children.Count > 0)
                {
                    // Each round adds and removes every queued node whose parent is already in the
                    // map; e.g. root 1, node 2 with parent 3, node 3 with parent 1: round one
                    // skips 2 and adds 3, round two adds 2.
                    int added = children.RemoveAll(child =>
                    {
                        SiteMapNode parent;
                        // A parent id that no row has is reported instead of leaving the node out.
                        if (!nodes.TryGetValue(child.Value, out parent))
                            throw new ProviderException("The parent " + child.Value + " of site map node " + child.Key.Key + " does not exist.");
                        if (FindSiteMapNodeFromKey(parent.Key) == null)
                            return false;
                        AddNode(child.Key, parent);
                        return true;
                    });
                    // A round that adds nothing means the remaining nodes only point at each other
                    // or themselves, so another round would never end.
                    if (added == 0)
                        throw new ProviderException("The site map nodes' parents form a cycle.");
                }
                return root;
            }
        }

        protected override SiteMapNode GetRootNodeCore()
        {
            return BuildSiteMap();
        }
    }
}
