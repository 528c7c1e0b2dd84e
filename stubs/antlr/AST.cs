// Replacement for the ANTLR 2 C# runtime (no package registry serves it):
// tree nodes, the node factory that builds the parser's tree, and token sets.
using System;
using System.Collections.Generic;
using System.IO;
using antlr.collections;
using antlr.collections.impl;

namespace antlr.collections
{
	public interface AST
	{
		AST getFirstChild();
		AST getNextSibling();
		void setFirstChild(AST c);
		void setNextSibling(AST n);
		void addChild(AST c);
		int getNumberOfChildren();
		void initialize(int t, string txt);
		void initialize(AST t);
		void initialize(Token tok);
	}
}

namespace antlr.collections.impl
{
	public class BitSet
	{
		protected long[] bits;

		public BitSet(long[] bits)
		{
			this.bits = bits;
		}

		public bool member(int el)
		{
			int w = el >> 6;
			return el >= 0 && w < bits.Length && (bits[w] & (1L << (el & 63))) != 0;
		}
	}

	public class ASTArray
	{
		public int size = 0;
		public AST[] array;

		public ASTArray(int capacity)
		{
			array = new AST[capacity];
		}

		public ASTArray add(AST node)
		{
			array[size++] = node;
			return this;
		}
	}
}

namespace antlr
{
	/// <summary>A tree node: first child and next sibling.</summary>
	public abstract class BaseAST : AST
	{
		protected BaseAST down;
		protected BaseAST right;

		public virtual AST getFirstChild() { return down; }
		public virtual AST getNextSibling() { return right; }
		public virtual void setFirstChild(AST c) { down = (BaseAST) c; }
		public virtual void setNextSibling(AST n) { right = (BaseAST) n; }

		public virtual void addChild(AST c)
		{
			if (c == null)
				return;
			if (down == null)
			{
				down = (BaseAST) c;
				return;
			}
			AST t = down;
			while (t.getNextSibling() != null)
				t = t.getNextSibling();
			t.setNextSibling(c);
		}

		public virtual int getNumberOfChildren()
		{
			int n = 0;
			for (AST t = down; t != null; t = t.getNextSibling())
				n++;
			return n;
		}

		public abstract void initialize(int t, string txt);
		public abstract void initialize(AST t);
		public abstract void initialize(Token tok);

		public virtual void xmlSerializeRootOpen(TextWriter outWriter) {}
		public virtual void xmlSerializeRootClose(TextWriter outWriter) {}

		/// <summary>Writes this node and its subtree.</summary>
		public virtual void xmlSerialize(TextWriter outWriter)
		{
			xmlSerializeRootOpen(outWriter);
			for (AST t = down; t != null; t = t.getNextSibling())
				((BaseAST) t).xmlSerialize(outWriter);
			xmlSerializeRootClose(outWriter);
		}
	}

	public class ASTPair
	{
		public AST root;
		public AST child;

		public void advanceChildToEnd()
		{
			if (child != null)
				while (child.getNextSibling() != null)
					child = child.getNextSibling();
		}
	}

	/// <summary>Creates tree nodes of the class registered for each token type, and links them.</summary>
	public class ASTFactory
	{
		private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		protected string defaultASTNodeTypeName;
		protected string[] nodeTypeNames = new string[0];

		public void setASTNodeType(string t) { defaultASTNodeTypeName = t; }

		public void setMaxNodeType(int max)
		{
			if (nodeTypeNames.Length <= max)
				Array.Resize(ref nodeTypeNames, max + 1);
		}

		public void setTokenTypeASTNodeType(int tokenType, string className)
		{
			setMaxNodeType(tokenType);
			nodeTypeNames[tokenType] = className;
		}

		public virtual AST create(Token tok)
		{
			int t = tok.getType();
			return create(tok, t < nodeTypeNames.Length && nodeTypeNames[t] != null ? nodeTypeNames[t] : defaultASTNodeTypeName);
		}

		public virtual AST create(Token tok, string className)
		{
			AST node = (AST) Activator.CreateInstance(resolve(className));
			node.initialize(tok);
			return node;
		}

		/// <summary>Finds a class by full name in any loaded assembly (the node classes live in the parser's assembly).</summary>
		private static Type resolve(string name)
		{
			lock (types)
			{
				if (!types.TryGetValue(name, out Type type))
				{
					foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
						if ((type = a.GetType(name)) != null)
							break;
					types[name] = type ?? throw new TypeLoadException("AST node class not found: " + name);
				}
				return type;
			}
		}

		/// <summary>Appends child (and its siblings) after the current child, or makes it the root.</summary>
		public virtual void addASTChild(ASTPair currentAST, AST child)
		{
			if (child == null)
				return;
			if (currentAST.root == null)
				currentAST.root = child;
			else if (currentAST.child == null)
				currentAST.root.setFirstChild(child);
			else
				currentAST.child.setNextSibling(child);
			currentAST.child = child;
			currentAST.advanceChildToEnd();
		}

		/// <summary>Makes root the new root, with the tree built so far as its children.</summary>
		public virtual void makeASTRoot(ASTPair currentAST, AST root)
		{
			if (root == null)
				return;
			root.addChild(currentAST.root);
			currentAST.child = currentAST.root;
			currentAST.advanceChildToEnd();
			currentAST.root = root;
		}

		/// <summary>Builds a tree: the first node is the root, the other non-null nodes its children.
		/// With no root, the first child becomes the root and the rest its siblings.</summary>
		public virtual AST make(ASTArray nodes)
		{
			AST root = nodes.array[0];
			AST tail = null;
			if (root != null)
				root.setFirstChild(null);
			for (int i = 1; i < nodes.size; i++)
			{
				AST n = nodes.array[i];
				if (n == null)
					continue;
				if (root == null)
					root = n;
				else if (tail == null)
					root.setFirstChild(n);
				else
					tail.setNextSibling(n);
				tail = n;
				while (tail.getNextSibling() != null)
					tail = tail.getNextSibling();
			}
			return root;
		}
	}
}
